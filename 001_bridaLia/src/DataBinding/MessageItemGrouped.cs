/*
 * Message list entries that carry a group heading, a severity icon and optional links for a
 * grouped WPF message view. MessageItemGrouped groups by translated severity title.
 * MessageItemGroupedByParts groups by message ID and, when tied to a nested part, exposes a
 * command that selects that part through the global command handler.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Sylenix.Dental;
using Sylenix.Utils;
using FileListView.Command;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp.LinkItem;
using fmWPFBase.Converter;
using fmWPFBase.Utilities;
using InfoBox;

namespace bridaLia.DataBinding
{
    public class MessageItemGrouped : MessageItem
    {
        public MessageItemGrouped(MessageSeverity severity, string text, string id, System.Drawing.Color color, List<LinkItem> links)
            : base(severity, text, id, color)
        {
            Links = links;
        }

        /// <summary>
        /// Heading for the severity group; severities other than error, warning and message get an
        /// empty heading.
        /// </summary>
        public virtual string MessageGroup
        {
            get
            {
                switch(ItemSeverity)
                {
                    case MessageSeverity.Error:
                        return MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error");
                    case MessageSeverity.Warning:
                        return MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning");
                    case MessageSeverity.Message:
                        return MultiLanguageUtil.TranslateStringID("Msg_Title_Message", "Message");
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Icon resource per severity, or null for any other severity.
        /// </summary>
        public ImageSource ImageSrc
        {
            get
            {
                switch (ItemSeverity)
                {
                    case MessageSeverity.Error:
                        return ImageConverter.ConvertImage("delete_32");
                    case MessageSeverity.Warning:
                        return ImageConverter.ConvertImage("warning_32");
                    case MessageSeverity.Message:
                        return ImageConverter.ConvertImage("info_32");
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Set once by the constructor; the reference is stored as passed, including null.
        /// </summary>
        public List<LinkItem> Links { get; private set; }

        public override string ToString()
        {
            return ItemText;
        }
    }

    public class MessageItemGroupedByParts : MessageItemGrouped
    {
        public MessageItemGroupedByParts(MessageSeverity severity, string text, string id, System.Drawing.Color color, List<LinkItem> links)
            : base(severity, text, id, color, links)
        {
        }

        /// <summary>
        /// A non-null part turns on ShowSelectPart, which is what creates SelectPartCommand;
        /// without a part the command stays null.
        /// </summary>
        public MessageItemGroupedByParts(MessageSeverity severity, string text, string id, System.Drawing.Color color, List<LinkItem> links,
                                  CommandContext cc, NestedPart nPart)
            : base(severity, text, id, color, links)
        {
            CC = cc;
            NPart = nPart;
            if(NPart != null)
            {
                ShowSelectPart = true;
            }
        }

        /// <summary>
        /// Groups these messages by their ID instead of by severity, so each distinct ID forms its
        /// own group.
        /// </summary>
        public override string MessageGroup => ItemID;

        private CommandContext CC { get; }
        public NestedPart NPart { get; }

        private bool mShowSelectPart = false;
        /// <summary>
        /// The command is created only on a change to true. Switching back to false keeps the
        /// existing command, so a false flag does not imply a null command.
        /// </summary>
        public bool ShowSelectPart
        {
            get
            {
                return mShowSelectPart;
            }
            set
            {
                if(mShowSelectPart != value)
                {
                    mShowSelectPart = value;
                    if(mShowSelectPart)
                    {
                        SelectPartCommand = new RelayCommand(Execute_SelectPart);
                    }
                }
            }
        }

        public RelayCommand SelectPartCommand { get; private set; }

        /// <summary>
        /// Replaces the current selection with just this message's part through a SetSelection
        /// command. If no handler instance exists, nothing happens, and any exception is shown in
        /// an error message box instead of propagating.
        /// </summary>
        public void Execute_SelectPart()
        {
            try
            {
                var selected = new List<object> { NPart };
                var setSel = new fmHyperDent.Commands.SetSelection {Selection = selected, SelectionOnly = true};
                var cHandler = CommandHandler.GetInstance();
                cHandler?.CommandExe(setSel);
            }
            catch(System.Exception ex)
            {
                LocString title = new LocString("Msg_Title_Error", "Error");
                fmInterfaceBase.Globals.ShowMessageBox(ex.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }
    }
}
