using System.ComponentModel;
using Sylenix.Geo;
using Sylenix.Dental;

using fmWPFApp.DataBinding;

using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

using bridaLia.AppLogic;

using fmUtilities;

using Sylenix.Utils;
using fmHyperDent.AppLogic;
namespace bridaLia.DataBinding
{
    /// <summary>
    /// Wraps one ScrewChannelThread of a NestedPart for list binding, or stands for the "none"
    /// entry. Unlike ScrewChannelItem, it subscribes to no events, so Destroy has nothing to
    /// release and no property change is ever raised here.
    /// </summary>
    public class ThreadItem : IDestroyable, INotifyPropertyChanged 
    {
        #region fields

        /// <summary>
        /// thread nreferenced
        /// </summary>
        private Sylenix.Dental.ScrewChannelThread mThread;

        /// <summary>
        /// inner threadcollection index
        /// </summary>
        private int mCollectionIndex;

        /// <summary>
        /// used for empty selection
        /// </summary>
        private bool mIsEmptySelectionItem;

        /// <summary>
        /// Part that holds this interface
        /// </summary>
        private NestedPart mPart;

        #endregion fields

        #region properties

        /// <summary>
        /// the referenced Thread
        /// </summary>
        public Sylenix.Dental.ScrewChannelThread Thread
        {
            get { return mThread; }
        }

        /// <summary>
        /// the position in the Thread collection
        /// </summary>
        public int CollectionIndex
        {
            get { return mCollectionIndex; }
        }

        /// <summary>
        /// used for empty selection
        /// </summary>
        public bool IsEmptySelectionItem
        {
            get { return mIsEmptySelectionItem; }
        }

        /// <summary>
        /// Part that holds this InterFace
        /// </summary>
        public NestedPart Part
        {
            get { return mPart; }
        }

        #endregion properties

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ThreadItem(Sylenix.Dental.ScrewChannelThread thread, NestedPart part, int collectionIndex)
        {
            mPart = part;
            mThread = thread;
            mCollectionIndex = collectionIndex;            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private ThreadItem()
        {
            // For the empty entry, the thread and the part stay null and the index stays 0.
            mIsEmptySelectionItem = true;                        
        }

        /// <summary>
        /// Create the empty item for none selection
        /// </summary>
        /// <returns></returns>
        public static ThreadItem CreateEmptySelectionItem()
        {
            return new ThreadItem();
        }
        #endregion constructor

        #region string properties

        /// <summary>
        /// the collection index
        /// </summary>
        public string CollectionIndexText
        {
            get
            {
                // Both texts end in two spaces to keep the index column spaced; the "none"
                // fallback is "-  ".
                if (IsEmptySelectionItem)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-  ");
                }
                else
                {
                    return string.Format("{0}  ", CollectionIndex); 
                }
            }
        } 

        /// <summary>
        /// This is a compiled string that can be shown in a listbox
        /// </summary>
        public override string ToString()
        {
            return ShortInfoText;
        }

        /// <summary>
        /// This is a compiled string that can be shown in a listbox
        /// </summary>
        public string ShortInfoText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                if (Thread == null || Part == null)
                {
                    return string.Empty;
                }

                return string.Format("");
            }
        }

        /// <summary>
        /// the thread name
        /// </summary>
        public string ThreadNameText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }

                // A real item without a thread shows nothing. Only the empty entry shows the dash.
                if (Thread == null)
                {
                    return string.Empty;
                }

                // The label is whatever the thread's own ToString returns.
                return string.Format("{0}", Thread.ToString());
            }
        }

        #endregion string properties

        #region IDestroyable members

        public void Destroy()
        {

        }

        #endregion IDestroyable members

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Check if PropertyChanged != null and invoke PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        #endregion INotifyPropertyChanged members

    }
}
