/*
 * Shows information about the parts chosen for preparation: the required height of a single
 * selected part, scaled where that applies, and that part's messages, grouped for display and
 * copyable to the clipboard. The part list arrives through the PartToPrepareChanged event and is
 * copied into mParts. Each change of the list detaches handlers from the old parts, attaches them
 * to the new ones and clears the cached height and messages. The height and the messages are kept
 * in cache fields that event handlers clear and the property getters rebuild lazily. Subscriptions
 * start in OnLoaded or when IsShown becomes true, and end in OnUnloaded, OnClosing or when IsShown
 * becomes false.
 */
using fmHyperDent.Commands;
using bridaLia.AppLogic;
using bridaLia.Controls;
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;
using fmWPFApp.LinkItem;
using Sylenix.Dental;
using fmUtilities;
using fmWPFBase.Utilities;
using fmWPFApp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using NestedPart = Sylenix.Dental.NestedPart;

using Color = System.Drawing.Color;
namespace dorviTor.Controls
{
    /// <summary>
    /// View model for this part messages dialog window.
    /// 
    /// This is also set as the DataContext for the part messages dialog window.
    /// </summary>
    public sealed class PreparePartMessagesViewModel : INotifyPropertyChanged
    {
        // Private fields

        private bool mIsShown = false;
        /// <summary>
        /// Holds a private copy of the last parts list received from PartToPrepareChanged. It is
        /// null until that event first arrives.
        /// </summary>
        private List<NestedPart> mParts = null;
        /// <summary>
        /// Holds the unscaled required height of the single part. Null means PartHeight looks it up
        /// again on its next read.
        /// </summary>
        private double? mPartHeight = null;
        /// <summary>
        /// Holds the cached, already ordered message list. Null means PartMessages rebuilds it on
        /// its next read.
        /// </summary>
        private ObservableCollection<MessageItemGroupedByParts> mPartMessages = null;

        #region Constructor

        /// <summary>
        /// Initializes a new PreparePartMessagesViewModel instance
        /// </summary>
        public PreparePartMessagesViewModel()
        {
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// OnLoaded event handler of the attached window (to be called manually by the window)
        /// </summary>
        public void OnLoaded()
        {
            // Removing the handler before adding it keeps this instance subscribed once, even if
            // OnLoaded runs again or IsShown has already subscribed.
            PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
            PrepareObjectGlobals.Instance.PartToPrepareChanged += OnPartToPrepareChanged;

            MillingDirectionViewModel.RequiredHeightChanged -= OnRequiredHeightChanged;
            MillingDirectionViewModel.RequiredHeightChanged += OnRequiredHeightChanged;

            AttachToPartMessages();
        }

        /// <summary>
        /// OnUnloaded event handler of the attached window (to be called by the window)
        /// </summary>
        public void OnUnloaded()
        {
            // Unloading removes both static event subscriptions together with the handlers on the
            // current parts.
            PrepareObjectGlobals.Instance.PartToPrepareChanged    -= OnPartToPrepareChanged;
            MillingDirectionViewModel.RequiredHeightChanged       -= OnRequiredHeightChanged;

            DetachFromPartMessages();
        }

        /// <summary>
        /// OnClosing event handler of the attached window (to be called manually by the window)
        /// </summary>
        public void OnClosing()
        {
            // Closing removes the part list subscription and the part handlers but leaves
            // RequiredHeightChanged subscribed.
            PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
            DetachFromPartMessages();
        }

        #endregion Public methods

        #region IsShown

        /// <summary>
        /// Returns if this object is used and shown in the attached view at least once (ie, whether this object is attached events and updates itself).
        /// 
        /// Lazily load updates so that messages are only updated when this panel is actually used.
        /// </summary>
        public bool IsShown
        {
            get { return mIsShown; }
            set
            {
                // Only a real change does any work, so setting the same value twice neither
                // subscribes twice nor detaches twice.
                if (mIsShown != value)
                {
                    mIsShown = value;

                    // Lazily update - save processor time and improve speed of "Select part" screen
                    if (mIsShown)
                    {
                        // Becoming shown subscribes to part list changes and hooks up the current
                        // parts' handlers. Hiding undoes both, so an unseen panel does no message
                        // work.
                        PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
                        PrepareObjectGlobals.Instance.PartToPrepareChanged += OnPartToPrepareChanged;

                        AttachToPartMessages();
                    }
                    else
                    {
                        PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
                        DetachFromPartMessages();
                    }
                }
            }
        }

        #endregion IsShown

        #region Parts

        /// <summary>
        /// Returns the list of selected parts
        /// </summary>
        public List<NestedPart> Parts
        {
            get { return mParts; }
            private set
            {
                // Handlers must come off the old parts before mParts is replaced, or those parts
                // would go on notifying this view model.
                DetachFromPartMessages();
                mParts = value;
                this.NotifyPropertyChanged("Parts");
                AttachToPartMessages();

                // Clearing the caches before raising the notifications makes the bound getters
                // rebuild the messages and the height for the new parts.
                mPartMessages = null;
                this.NotifyPropertyChanged("PartMessages");
                this.NotifyPropertyChanged("HasPartMessages");
                
                this.NotifyPropertyChanged("IsSinglePart");

                mPartHeight = null;
                this.NotifyPropertyChanged("PartHeight");
            }
        }

        /// <summary>
        /// Returns whether or not there's only a single part in the parts list
        /// </summary>
        public bool IsSinglePart
        {
            // Height and messages are shown only when exactly one part is selected.
            get { return Parts != null && Parts.Count == 1; }
        }

        #endregion Parts

        #region Prepare parts changed

        private void OnPartToPrepareChanged(object sender, List<NestedPart> partsToPrepare)
        {
            // The list is copied so that later edits to the event's list do not change mParts. A
            // null list becomes an empty one, which makes IsSinglePart false.
            Parts = (partsToPrepare != null) ? new List<NestedPart>(partsToPrepare) : new List<NestedPart>(0);
        }

        private void OnRequiredHeightChanged(double height)
        {
            // The reported height goes straight into the cache, so the next PartHeight read skips
            // the search for the control in the window.
            mPartHeight = height;
            this.NotifyPropertyChanged("PartHeight");
        }

        #endregion Prepare parts changed

        #region Part height

        /// <summary>
        /// Returns the height of the selected part to present as information
        /// </summary>
        public string PartHeight
        {
            get
            {
                // Zero parts or several parts give empty text.
                if (!IsSinglePart)
                    return string.Empty;

                if (mPartHeight == null)
                {
                    // On a cache miss, the milling direction control in the main window supplies
                    // the height if it is found. Otherwise the part's own RequiredHeight is used.
                    var milling = VisualUtil.FindChild<MillingDirectionControl>(((fmWPFBase.Globals) Globals.GetInstance()).GetMainAppWindow(), string.Empty);
                    mPartHeight = milling != null ? milling.ViewModel.RequiredHeight : Parts[0].RequiredHeight;
                }

                // Scaling is applied to a local copy, and mPartHeight keeps the unscaled value, so
                // each read scales again from the cache.
                var height = mPartHeight.Value;
                bool isInsightScaled = false;

                var commandContext = Globals.GetInstance()?.GetCommandContext();

                // When a blank is in the context, only its ScalingZ counts, even if it is 1.0 or
                // less. The material's DefaultScaleZ is consulted only when there is no blank. For
                // example, 10 mm with ScalingZ 1.25 becomes 12.5 mm and gets the translated
                // "Scaled" suffix.
                if (commandContext?.GetBlankFromContext() is Blank blank)
                {
                    if (blank.ScalingZ > 1.0)
                    {
                        height *= blank.ScalingZ;
                        isInsightScaled = true;
                    }
                }
                else // no blank (Lab mode)
                {
                    var  partMatl = Parts[0].Part.IntendedMaterial; // check if part is for scaled Insight material
                    if (partMatl?.DefaultScaleZ > 1.0)
                    {
                        height *= partMatl.DefaultScaleZ;
                        isInsightScaled = true;
                    }
                }

                // The height is formatted through StringUtil with a fixed argument of 2 rather
                // than the global decimal-digit setting.
                string buffer = StringUtil.GetFormattedText(height, 2);
                string translatedMm = MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");

                return !isInsightScaled ?
                          $"{buffer} {translatedMm}" :
                          $"{buffer} {translatedMm} - {MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_Scaled", "Scaled")}";
            }
        }

        #endregion Part height

        #region Part messages

        /// <summary>
        /// Every non-null entry of Parts is subscribed to three handlers: its part's field changes,
        /// its own field changes and its part's message changes. DetachFromPartMessages removes the
        /// same three.
        /// </summary>
        private void AttachToPartMessages()
        {
            foreach (NestedPart nestedPart in Parts.WhereNotNull())  //NoCyclomaticTest
            {
                nestedPart.Part.FieldChanged += OnPartFieldChanged;
                nestedPart.FieldChanged += OnNestedPartFieldChanged;

                var messages = nestedPart?.Part?.Messages;

                if (messages != null)
                {
                    messages.MessagesChanged -= OnObjectMessagesChanged;
                    messages.MessagesChanged += OnObjectMessagesChanged;
                }
            }
        }

        private void DetachFromPartMessages()
        {
            foreach (NestedPart nestedPart in Parts.WhereNotNull())  //NoCyclomaticTest
            {
                nestedPart.Part.FieldChanged -= OnPartFieldChanged;
                nestedPart.FieldChanged -= OnNestedPartFieldChanged;

                var messages = nestedPart?.Part?.Messages;

                if (messages != null)
                {
                    messages.MessagesChanged -= OnObjectMessagesChanged;
                }
            }
        }

        private void OnPartFieldChanged(object sender, string name)
        {
            // An intended material change can alter the Z scale factor that is used when no blank
            // is loaded. The cached unscaled height therefore stays, and only the displayed text
            // is refreshed.
            if (name.ToLower(CultureInfo.InvariantCulture) == "intendedmaterial")
                this.NotifyPropertyChanged("PartHeight");
        }

        private void OnNestedPartFieldChanged(object sender, string name)
        {
            if (name.ToLower(CultureInfo.InvariantCulture) == "requiredheight")
            {
                // A changed required height clears the cache, so the next read repeats the control
                // lookup or falls back to the part's value.
                mPartHeight = null;
                this.NotifyPropertyChanged("PartHeight");
            }
        }

        private void OnObjectMessagesChanged(object sender)
        {
            // The message cache is dropped and the scene is marked invalid, so that it redraws
            // after message changes.
            mPartMessages = null;
            this.NotifyPropertyChanged("PartMessages");
            this.NotifyPropertyChanged("HasPartMessages");

            var commandContext = Globals.GetInstance()?.GetCommandContext();

            if (commandContext?.Scene != null)
                commandContext.Scene.raise_SceneInvalid();
        }

        /// <summary>
        /// Returns whether or there are any part messages
        /// </summary>
        public bool HasPartMessages
        {
            // Reading this builds and caches PartMessages if it is not cached yet.
            get { return PartMessages != null && PartMessages.Count > 0; }
        }

        /// <summary>
        /// Returns part messages grouped by type in a collection view source
        /// </summary>
        public ObservableCollection<MessageItemGroupedByParts> PartMessages
        {
            get
            {
                // A cached list is returned as it is, including an empty one built when there was
                // not exactly one part.
                if (mPartMessages != null)
                    return mPartMessages;

                var messages = new ObservableCollection<MessageItemGroupedByParts>();

                // Messages are listed only for a single part. In any other case the empty
                // collection is cached.
                if (Parts != null && Parts.Count == 1)
                {
                    var messageCollection = new List<MessageItemGroupedByParts>();

                    foreach (NestedPart nestedPart in Parts)  //NoCyclomaticTest
                    {
                        // Deleted parts contribute no messages.
                        if (nestedPart == null || nestedPart.IsDeleted())
                            continue;

                        foreach (ObjectMessageItem partsMessage in nestedPart?.Part?.Messages.WhereNotNull())  //NoCyclomaticTest
                        {
                            messageCollection.Add(new MessageItemGroupedByParts(
                                    partsMessage.Severity,
                                    partsMessage.Message.GetString(),
                                    nestedPart.Part.Name,
                                    Color.Black,
                                    LinkItemManager.Instance?.GetLinkItems(partsMessage.ID, partsMessage.Message)
                            ));
                        }
                    }

                    // Three passes put all errors first, then warnings, then info messages, each
                    // in collection order, and other severities are dropped. For example, W1, E1,
                    // I1, W2 becomes E1, W1, W2, I1.
                    foreach (MessageItemGroupedByParts messageItemGroupedByParts in messageCollection)  //NoCyclomaticTest
                    {
                        if (messageItemGroupedByParts?.ItemSeverity == MessageSeverity.ERROR)
                            messages.Add(messageItemGroupedByParts);
                    }

                    foreach (MessageItemGroupedByParts messageItemGroupedByParts in messageCollection)  //NoCyclomaticTest
                    {
                        if (messageItemGroupedByParts?.ItemSeverity == MessageSeverity.WARNING)
                            messages.Add(messageItemGroupedByParts);
                    }

                    foreach (MessageItemGroupedByParts messageItemGroupedByParts in messageCollection)  //NoCyclomaticTest
                    {
                        if (messageItemGroupedByParts?.ItemSeverity == MessageSeverity.INFO)
                            messages.Add(messageItemGroupedByParts);
                    }
                }

                // Grouping is set on the collection's default view, which item controls bound to
                // this collection use, and it groups the items by their MessageGroup property.
                var collectionView = CollectionViewSource.GetDefaultView(messages);
                collectionView.GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));
                mPartMessages = messages;

                return mPartMessages;
            }
        }

        /// <summary>
        /// Copies message data to the clipboard
        /// </summary>
        public void OnCopyToClipboard()
        {
            var sb = new StringBuilder();
            if (PartMessages != null)
            {
                // Messages are put into buckets by ItemID. Each bucket is written as a translated
                // "Part messages" heading followed by one "● " line per message text.
                Dictionary<String, List<MessageItemGroupedByParts>> groupedMessageItems
                    = new Dictionary<string, List<MessageItemGroupedByParts>>();

                foreach(MessageItemGroupedByParts messageItem  in PartMessages)  //NoCyclomaticTest
                {
                    if (messageItem == null)
                        continue;
                    
                    List<MessageItemGroupedByParts> thisItemGroup;
                    if(groupedMessageItems.TryGetValue(messageItem.ItemID, out thisItemGroup))
                    {
                        thisItemGroup.Add(messageItem);
                    }
                    else
                    {
                        thisItemGroup = new List<MessageItemGroupedByParts> { messageItem };
                        groupedMessageItems.Add(messageItem.ItemID,thisItemGroup);
                    }
                }
                foreach (string key in groupedMessageItems.Keys)  //NoCyclomaticTest
                {
                    // Entries with an empty ItemID are left out of the copied text.
                    if (string.IsNullOrEmpty(key))
                        continue;
                    List<MessageItemGroupedByParts> thisIdCollection;
                    if(groupedMessageItems.TryGetValue(key, out thisIdCollection))
                    {
                        sb.AppendLine(MultiLanguageUtil.TranslateStringID("Form_Dialog_PartMessages", "Part messages"));

                        if (thisIdCollection != null)
                        {
                            foreach (MessageItemGroupedByParts thisMessageItem in thisIdCollection)   //NoCyclomaticTest
                            {
                                if (thisMessageItem == null)
                                    continue;

                                sb.Append("● ");
                                sb.AppendLine(thisMessageItem.ItemText);
                            }
                        }
                    }
                }
            }
            // The clipboard is set even when there is nothing to copy, in which case it receives
            // an empty string.
            ClipboardUtil.SetTextToClipboard(sb.ToString());
        }

        #endregion Part messages

        #region INotifyPropertyChanged

        /// <summary>
        /// Event raised when a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A call without an argument takes the caller's member name, and a null or empty name is
        /// ignored rather than raised.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
