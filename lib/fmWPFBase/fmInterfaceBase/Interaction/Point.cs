/*
 * Holds pixel values for the model view. Point is a mutable class whose parameterless constructor
 * gives (0, 0). Size is a struct of integer width and height.
 */
namespace fmInterfaceBase.Interaction {
    /// <summary>A position in the model view, in pixels.</summary>
    public class Point {
        public Point() { }

        public Point(double x, double y) {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Joins the two numbers with a comma; e.g. X 1.5 and Y 2 give "1.5,2".
        /// </summary>
        public override string ToString() { return X + "," + Y; }
    }

    /// <summary>A size in pixels.</summary>
    public struct Size {
        public Size(int width, int height) {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
