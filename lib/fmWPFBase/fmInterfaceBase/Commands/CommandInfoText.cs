using System.Collections.Generic;

namespace fmInterfaceBase.Commands {
    /// <summary>
    /// The information line of the application: a stack of the texts running commands inserted. The text on
    /// top is shown; whoever shows it listens to UpdateTextFromType.
    /// </summary>
    public class CommandInfoText {
        public delegate void UpdateTextFromTypeHandler(string infoText, CommandMessage.MessageTypeEnum messageType);

        /// <summary>Raised whenever the shown text changes.</summary>
        public event UpdateTextFromTypeHandler UpdateTextFromType;

        private readonly List<KeyValuePair<string, CommandMessage.MessageTypeEnum>> mStack = new List<KeyValuePair<string, CommandMessage.MessageTypeEnum>>();
        private string mText = string.Empty;
        private CommandMessage.MessageTypeEnum mType = CommandMessage.MessageTypeEnum.None;

        public string Text => mText;
        public CommandMessage.MessageTypeEnum MessageType => mType;
        public int Count => mStack.Count;

        /// <summary>Puts a text on top of the stack and shows it.</summary>
        public void InsertInformation(string text, CommandMessage.MessageTypeEnum type) {
            mStack.Add(new KeyValuePair<string, CommandMessage.MessageTypeEnum>(text ?? string.Empty, type));
            Show(text, type);
        }

        /// <summary>Shows a text without putting it on the stack; the next change replaces it.</summary>
        public void InsertInformation_NoStack(string text, CommandMessage.MessageTypeEnum type = CommandMessage.MessageTypeEnum.Message) {
            Show(text, type);
        }

        /// <summary>Removes the text on top and shows the one below (or nothing).</summary>
        public void RemoveLastInformation() {
            if (mStack.Count > 0)
                mStack.RemoveAt(mStack.Count - 1);
            if (mStack.Count > 0)
                Show(mStack[mStack.Count - 1].Key, mStack[mStack.Count - 1].Value);
            else
                Show(string.Empty, CommandMessage.MessageTypeEnum.None);
        }

        /// <summary>Shows the current text again.</summary>
        public void Update() {
            UpdateTextFromType?.Invoke(mText, mType);
        }

        private void Show(string text, CommandMessage.MessageTypeEnum type) {
            mText = text ?? string.Empty;
            mType = type;
            Update();
        }
    }
}
