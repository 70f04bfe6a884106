/*
 * Holds one calculation log line and a serious flag, both fixed at construction, and shows the
 * line as its text.
 */
namespace bridaLia.Controls
{
    public class CalcMessage
    {
        public CalcMessage(string message, bool serious)
        {
            this.Message = message;
            this.Serious = serious;
        }

        public string Message { get; }

        public bool Serious { get; }

        public override string ToString()
        {
            // Null or empty text falls back to the default type-name string.
            if (string.IsNullOrEmpty(this.Message))
            {
                return base.ToString();
            }

            return this.Message;
        }
    }
}
