using Sylenix.Dental;
using fmWPFApp.DataBinding;
using fmWPFBase.Utilities;
using System.Windows.Media;
using bridaLia.AppLogic;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// PrepLineType with unique ID and short name
    /// </summary>
    public class PreparationLineTypeItem : TypeItem
    {
        #region fields

        /// <summary>
        /// the PrepLineType
        /// </summary>
        private PrepLineType mPrepLineType = PrepLineType.None;

        /// <summary>
        /// the image dimension
        /// </summary>
        private double mImageDim = 24;

        #endregion fields

        #region constructor

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="typeString"></param>
        public PreparationLineTypeItem(string typeID, PrepLineType prepLineType, double imageDim)
            : base(typeID)
        {
            mPrepLineType = prepLineType;
            // The same size is used for both the normal and the negative image. The field default
            // of 24 is always replaced here.
            mImageDim = imageDim;
        }

        #endregion constructor

        #region TypeItem properties
        

        /// <summary>
        /// the PrepLineType
        /// </summary>
        public override object TypeValue
        {
            get
            {
                // The enum value is boxed on each read, so comparisons against TypeValue must use
                // Equals, not reference equality.
                return mPrepLineType;
            }
        }

        /// <summary>
        /// the image source
        /// </summary>
        public override ImageSource ImageSrc
        {
            get
            {
                return ObjectImages.GetPreparationLineTypeImage(mPrepLineType, mImageDim);
            }
        }

        /// <summary>
        /// the negativ image source
        /// </summary>
        public ImageSource ImageSrcNeg
        {
            get
            {
                // Same lookup as ImageSrc but with the trailing flag set, which gives the negative
                // variant.
                return ObjectImages.GetPreparationLineTypeImage(mPrepLineType, mImageDim, true);
            }
        }


        /// <summary>
        /// the Label shown in the combobox
        /// </summary>
        public override string Label
        {
            get
            {
                // The translation key is built from the enum name, so PrepLineType.None looks up
                // "Dental_None". When no translation exists, the plain enum name is shown.
                return MultiLanguageUtil.TranslateStringID($"Dental_{mPrepLineType}", 
                       mPrepLineType.ToString());
            }
        }

        #endregion TypeItem properties
    }
}
