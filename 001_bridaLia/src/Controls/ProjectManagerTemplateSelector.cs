using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace bridaLia.Controls
{
    /// <summary>
    /// selects material style when not the bottom level group in the
    /// project manager is bound and 
    /// selects color style when the bottom level group is bound
    /// </summary>
    public class ProjectManagerTemplateSelector : StyleSelector
    {
        #region properties

        /// <summary>
        /// the material style
        /// </summary>
        public System.Windows.Style MaterialStyle { get; set; }

        /// <summary>
        /// the color style
        /// </summary>
        public System.Windows.Style ColorStyle { get; set; }

        #endregion properties

        #region override StyleSelector methods
        /// <summary>
        /// the override that selects the style
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Treats the item as a CollectionViewGroup. Groups above the bottom level get
            // MaterialStyle, and bottom-level groups, whose items are the leaves, get ColorStyle.
            if (!(item as CollectionViewGroup).IsBottomLevel)
            {
                return this.MaterialStyle;
            }
            else
            {
                return this.ColorStyle;
            }
        }

        #endregion override StyleSelector methods
    }
}
