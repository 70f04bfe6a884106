/*
 * Collects the messages of nested parts so they can be shown and copied. The constructor keeps its
 * own copy of the part list. HasMessagesToShow lets a caller check first whether any part that is
 * not deleted has messages. PartMessages turns each message of such parts into a
 * MessageItemGroupedByParts, and its default view groups them by MessageGroup. OnCopyToClipboard
 * reads PartMessages and writes a plain-text list grouped by ItemID, and OnClosing empties the
 * copied list.
 */
using bridaLia.DataBinding;
using Sylenix.Dental;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Colors = System.Windows.Media.Colors;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp.LinkItem;
using Color = System.Drawing.Color;

namespace bridaLia.Controls.Calculation
{
    public class PartMessageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Private copy of the parts given to the constructor. It stays null when null was passed,
        /// and then PartMessages yields an empty collection.
        /// </summary>
        protected List<NestedPart> mNestedParts;

        public PartMessageViewModel(List<NestedPart> nParts)
        {
            // Because this is a copy, changes to the caller's list and the Clear in OnClosing
            // don't affect each other.
            if( nParts != null )
                mNestedParts = new List<NestedPart>( nParts );
        }
        public void OnLoaded()
        {
        }
        public void OnClosing()
        {
            if (mNestedParts != null)
            {
                mNestedParts.Clear();
            }
        }

        /// <summary>
        /// Static, so it can be asked before a view model exists. A null or empty list gives false.
        /// </summary>
        public static bool HasMessagesToShow(List<NestedPart> nParts)
        {
            if( nParts == null || nParts.Count == 0 )
                return false;
            
            foreach( NestedPart nPart in nParts )
            {
                // Skips null entries, entries without a Part and deleted parts, which is the same
                // part filter PartMessages uses.
                if( nPart != null && nPart.Part != null && !nPart.IsDeleted() )
                {
                    if( nPart.Messages  != null && !nPart.IsDeleted() )
                    {
                        // Returns at the first qualifying part that has one or more messages, so
                        // later parts are not checked.
                        if( nPart.Messages.Count() > 0 )
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each get builds a new collection, so every caller receives its own snapshot, not a
        /// shared list that updates.
        /// </summary>
        public ObservableCollection<MessageItemGroupedByParts> PartMessages
        {
            get 
            {
                // If Globals.GetInstance() returns null, every item gets a null context.
                CommandContext context = Globals.GetInstance()?.GetCommandContext();

                var partMessages = new ObservableCollection<MessageItemGroupedByParts>();
                                
                IEnumerable<MessageItem> result = null;
                // Declared as MessageItem but filled only with MessageItemGroupedByParts, which
                // the filter below casts back.
                List<MessageItem> objectItems = new List<MessageItem>();

                if (mNestedParts != null)
                {
                    foreach (NestedPart nPart in mNestedParts)
                    {
                        if (nPart != null && nPart.Part != null && !nPart.IsDeleted())
                        {
                            if (nPart.Messages != null && !nPart.IsDeleted())
                            {
                                foreach (ObjectMessageItem item in nPart.Messages)
                                {
                                    // Each message that is not null becomes one item. It carries
                                    // the severity, the message text, the part's name, black text,
                                    // its link items (null when LinkItemManager.Instance is null),
                                    // the context and the part. For example, a part "P1" with two
                                    // messages yields two items named "P1".
                                    if (item != null)
                                        objectItems.Add(new MessageItemGroupedByParts(item.Severity, item.Message.GetString(), nPart.Part.Name, System.Drawing.Color.Black, LinkItemManager.Instance?.GetLinkItems(item.ID, item.Message), context, nPart));
                                }
                            }
                        }
                    }
                    result = objectItems;
                }

                if (result != null)
                {
                    // The as-cast followed by the null filter drops any element that is not a
                    // MessageItemGroupedByParts.
                    IEnumerable<MessageItemGroupedByParts> settingsMessages = result.Select(val => val as MessageItemGroupedByParts).Where(val => val != null);

                    if (settingsMessages != null)
                    {
                        foreach (MessageItemGroupedByParts messageItem in settingsMessages)
                        {
                            if( messageItem != null )
                                partMessages.Add(messageItem);
                        }
                    }
                }

                // Grouping is added to the default view that a binding to this collection
                // displays, so the list appears grouped by MessageGroup while the collection keeps
                // its own order.
                CollectionView partMessagesView = (CollectionView)CollectionViewSource.GetDefaultView(partMessages);
                partMessagesView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(MessageItemGroupedByParts.MessageGroup)));
                
                return partMessages;
            }
        }

        /// <summary>
        /// Groups by ItemID, not by the view's MessageGroup. Each ItemID is written as a heading
        /// line, followed by one "● " line per item text in collection order. For example, two
        /// items with ItemID "A" give the heading "A" and two bullet lines under it.
        /// </summary>
        public void OnCopyToClipboard()
        {
            StringBuilder sb = new StringBuilder();
            
            // Each read of PartMessages rebuilds the collection, so this check and the loop below
            // work on separately built snapshots.
            if( PartMessages != null )
            {
                Dictionary<string, List<MessageItemGroupedByParts>> messageDictionary = new Dictionary<string, List<MessageItemGroupedByParts>>();

                foreach (MessageItemGroupedByParts partMessage in PartMessages)
                {
                    if (partMessage != null)
                    {
                        List<MessageItemGroupedByParts> messageItemGroupedByParts;
                        if (messageDictionary.TryGetValue(partMessage.ItemID, out messageItemGroupedByParts))
                        {
                            messageItemGroupedByParts.Add(partMessage);
                        }
                        else
                        {
                            messageDictionary.Add(partMessage.ItemID, messageItemGroupedByParts = new List<MessageItemGroupedByParts>() { partMessage });
                        }
                    }
                }
                
                foreach( string messageGroup in messageDictionary.Keys )
                {
                    // Items whose ItemID is empty are collected but never written.
                    if ( !string.IsNullOrEmpty( messageGroup ) )
                    {
                        List<MessageItemGroupedByParts> messageItemGroupedByParts;
                        if ( messageDictionary.TryGetValue( messageGroup, out messageItemGroupedByParts ) )
                        {
                            sb.AppendLine( messageGroup );
                            
                            if( messageItemGroupedByParts != null )
                            {
                                foreach( MessageItemGroupedByParts partMessage in messageItemGroupedByParts )
                                {
                                    if( partMessage != null )
                                    {
                                        sb.Append( "● " );
                                        sb.AppendLine( partMessage.ItemText );
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs even when nothing was collected, and then puts an empty string on the
            // clipboard.
            Clipboard.SetText(sb.ToString());
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
