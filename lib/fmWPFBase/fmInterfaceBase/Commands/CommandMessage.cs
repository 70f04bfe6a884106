namespace fmInterfaceBase.Commands {
    /// <summary>The texts a command shows to the user, and which of them counts when it ends.</summary>
    public class CommandMessage {
        /// <summary>Kind of the message; the spellings the callers use for the same kind are equal.</summary>
        public enum MessageTypeEnum {
            None = 0, NONE = None, NOTHING = None, kNone = None,
            Message,
            Status,
            Interactive,
            CommandStep,
            Stroke,
            AutoHide,
            OBJECT_INFORMATION_MESSAGE,
            OneParameterCancel,
            MultipleParametersCancel,
            OK, kSuccess = OK, SuccessMainMessage = OK,
            Warning,
            Error, ERROR = Error, ErrorMainMessage = Error, kFailed = Error
        }

        /// <summary>When true, the user interaction message is shown as soon as the command starts.</summary>
        public bool UpdateImmediately { get; set; }
        public MessageTypeEnum MessageType { get; set; } = MessageTypeEnum.None;
        public string UserInteractionMessage { get; set; } = string.Empty;
        public string SupportMessage { get; set; } = string.Empty;
        public string SuccessMessage { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;
        public string LockMessage { get; set; } = string.Empty;

        /// <summary>The text to show when the command ends, chosen by MessageType; empty for none.</summary>
        public string GetEndMessage() {
            switch (MessageType) {
                case MessageTypeEnum.Message:
                case MessageTypeEnum.Status:
                case MessageTypeEnum.OK:
                    return SuccessMessage ?? string.Empty;
                case MessageTypeEnum.Warning:
                    return string.IsNullOrEmpty(LockMessage) ? (ErrorMessage ?? string.Empty) : LockMessage;
                case MessageTypeEnum.Error:
                    return ErrorMessage ?? string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
