using System.Windows.Input;

namespace fmWPFApp.LinkItem
{
    /// <summary>A link shown with a message: its text and the command that helps with the message.</summary>
    public class LinkItem
    {
        public LinkItem(string text, ICommand command)
        {
            Text = text;
            Command = command;
        }

        public string Text { get; }
        public ICommand Command { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
