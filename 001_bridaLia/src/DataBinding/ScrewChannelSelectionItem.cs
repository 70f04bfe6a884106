using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// item for ScrewChannel selection combobox
    /// </summary>
    public class ScrewChannelSelectionItem
    {
        /// <summary>
        /// Private, so instances come only from the two factories, and an empty ID always means the
        /// "all" entry.
        /// </summary>
        private ScrewChannelSelectionItem(string id)
        {
            ID = id;
        }

        /// <summary>
        /// create the All combobox item
        /// </summary>
        /// <returns></returns>
        public static ScrewChannelSelectionItem CreateAllItem()
        {
            return new ScrewChannelSelectionItem(string.Empty);
        }

        /// <summary>
        /// create the Cad Info combobox item
        /// </summary>
        /// <returns></returns>
        public static ScrewChannelSelectionItem CreateCadInfoItem(string cadInfo)
        {
            // A null or empty cadInfo produces an item that IsAllItem and Name treat exactly like
            // the "all" entry.
            return new ScrewChannelSelectionItem(cadInfo);
        }


        /// <summary>
        /// the id string ("" for the all item)
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// true if this item selects all
        /// </summary>
        public bool IsAllItem
        {
            get
            {
                return string.IsNullOrEmpty(ID);
            }
        }

        /// <summary>
        /// the name to be shown in the combobox
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(ID))
                {
                    return MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_SelAll", "Select all");
                }

                // Prefixes the translated "Select" word, so ID "X" is shown as "Select X".
                return MultiLanguageUtil.TranslateStringID("General_Select", "Select") + " " + ID;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
