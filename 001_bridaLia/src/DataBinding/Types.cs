using System.Windows.Media;
using bridaLia.AppLogic;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using fmWPFApp.DataBinding;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// PartType with unique ID and short name
    /// </summary>
    public class NestedPartTypeItem : TypeItem
    {
        #region fields

        /// <summary>
        /// the PartType
        /// </summary>
        private IPartType mIPartType;

        #endregion fields

        #region constructor

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="typeString"></param>
        public NestedPartTypeItem(string typeID, IPartType iPartType)
            : base(typeID)
        {
            // TypeValue hands back this IPartType itself, so a combobox selection maps straight to
            // the part type. Null is accepted and gives an empty label.
            mIPartType = iPartType;
        }

        #endregion constructor

        #region TypeItem properties

        /// <summary>
        /// the IPartType
        /// </summary>
        public override object TypeValue
        {
            get
            {
                return mIPartType;
            }
        }

        /// <summary>
        /// the image source
        /// </summary>
        public override ImageSource ImageSrc
        {
            get
            {
                // The image is looked up from ObjectImages on every read; nothing is cached in
                // this item.
                return ObjectImages.GetTypeImage(mIPartType);
            }
        }

        /// <summary>
        /// the Label shown in the combobox
        /// </summary>
        public override string Label
        {
            get
            {
                if (mIPartType == null)
                {
                    return string.Empty;
                }

                return mIPartType.DisplayString;
            }
        }

        #endregion TypeItem properties
    }

    /// <summary>
    /// MillStrategyProfile with unique ID and short name
    /// </summary>
    public class NestedPartTemplateItem : TypeItem
    {
        #region fields

        /// <summary>
        /// the MillStrategyProfile
        /// </summary>
        private MillStrategyProfile mMillStrategyProfile;

        #endregion fields

        #region constructor

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="typeString"></param>
        public NestedPartTemplateItem(string typeID, MillStrategyProfile millStrategyProfile)
            : base(typeID)
        {
            // TypeValue hands back this MillStrategyProfile itself, so the selection maps straight
            // to the profile. Null gives an empty label.
            mMillStrategyProfile = millStrategyProfile;
        }

        #endregion constructor

        #region TypeItem properties

        /// <summary>
        /// the MillStrategyProfile
        /// </summary>
        public override object TypeValue
        {
            get
            {
                return mMillStrategyProfile;
            }
        }

        /// <summary>
        /// the image source
        /// </summary>
        public override ImageSource ImageSrc
        {
            get
            {
                // Template entries never carry an image, so the combobox shows text only.
                return null;
            }
        }

        /// <summary>
        /// the Label shown in the combobox
        /// </summary>
        public override string Label
        {
            get
            {
                if (mMillStrategyProfile == null)
                {
                    return string.Empty;
                }

                return mMillStrategyProfile.Name;
            }
        }

        #endregion TypeItem properties
    }
}
