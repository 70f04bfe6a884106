/*
 * Reacts to a fixture change by clearing the scene's view pre-rotation and turning the camera back
 * by that same rotation, simulating the fixture turning relative to the viewer. Nothing happens
 * without a command context that has a scene.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;


namespace bridaLia.AppLogic
{
    public class FixtureHandler
    {
        public static void FixtureChanged(Fixture fixture)
        {
            // rotate scene relative to viewer, simulate fixture rotation
            if ((Globals.GetInstance().GetCommandContext() != null) &&
                (Globals.GetInstance().GetCommandContext().Scene != null))
            {
                double dPreAngle = 0d;
                double dDevPreAngle = 0d;
                Vector3d axisPre = new Vector3d(0d, 0d, 1d);
                Vector3d axisDev = new Vector3d(0d, 0d, 1d);

                // The current pre-rotation is read before it is reset below, because the
                // compensating camera turn needs the old angle and axis.
                dPreAngle = Globals.GetInstance().GetCommandContext().Scene.GetViewPreAngle();
                axisPre = Globals.GetInstance().GetCommandContext().Scene.GetViewPreAxis();

                if ((AppGlobals.Instance() != null) && (AppGlobals.Instance().GetValue("usedevview") != null))
                {
                    bool useDevView = (bool)AppGlobals.Instance().GetValue("usedevview");
                }

                Globals.GetInstance().GetCommandContext().Scene.SetViewPreRotation(0d, new Vector3d(0d, 0d, 1d));

                {
                    dDevPreAngle = 0d;
                    axisDev = new Vector3d(0d, 0d, 1d);

                    // The reference is no rotation about Z. A stored pre-rotation of 30 about Z
                    // therefore leads to a camera turn of -30 about that axis around the origin,
                    // followed by a scene invalidation to redraw. An axis that differs while the
                    // angle is zero only invalidates the scene.
                    if (dPreAngle != dDevPreAngle ||
                        axisPre.X != axisDev.X ||
                        axisPre.Y != axisDev.Y ||
                        axisPre.Z != axisDev.Z)
                    {
                        if (dPreAngle != 0d)
                        {
                            Globals.GetInstance().GetCommandContext().Scene.RotateCamera(axisPre, -dPreAngle, new Point3d(0d, 0d, 0d), false);
                        }

                        if (dDevPreAngle != 0d)
                        {
                            Globals.GetInstance().GetCommandContext().Scene.RotateCamera(axisDev, dDevPreAngle, new Point3d(0d, 0d, 0d), false);
                        }

                        Globals.GetInstance().GetCommandContext().Scene.raise_SceneInvalid();
                    }
                }
            }
        }
    }
}
