/*
 * A Border subclass that adds Foreground and IsSelected dependency properties. Both properties
 * inherit their values down the element tree. It points its default style key at its own type so
 * that a theme style can supply its look. The default Foreground is the brush resource
 * "ThemeForegroundBrush", read once in the static constructor. Both change callbacks only cast the
 * sender, so the values take effect through bindings and styles.
 */
using fmWPFBase.Controls.UserControls;
using System.Linq;
using fmWPFApp.Interaction.WPF;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using fmWPFBase;
using InfoBox;
using fmHyperDent.AppLogic;
using Sylenix.Utils;
using System.Windows.Media;
using Sylenix.Dental;

namespace bridaLia.Controls
{
     public class SlotItemControl : Border
    {
        /// <summary>
        /// Runs once before first use, so the resource must already be loadable then; a missing
        /// resource or a non-Brush value gives a null default through the as-cast.
        /// </summary>
        static SlotItemControl()
        {
            // Border has no Foreground of its own, so this registers a new property on this type
            // rather than overriding one.
            ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(SlotItemControl)
                , new FrameworkPropertyMetadata(Globals.GetInstance().GetResource("ThemeForegroundBrush") as Brush, FrameworkPropertyMetadataOptions.Inherits, OnForegroundChanged));

            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SlotItemControl)
                , new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnIsSelectedChanged));
            // Makes WPF look up a style keyed by typeof(SlotItemControl) in the theme resources
            // instead of Border's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlotItemControl), new FrameworkPropertyMetadata(typeof(SlotItemControl)));
        }

        /// <summary>
        /// The Foreground property that is inherited from the parent
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty;

        /// <summary>
        /// Gets or sets the Foreground
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public Brush Foreground
        {
            get
            {
                return (Brush)GetValue(ForegroundProperty);
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }

        /// <summary>
        /// On Foreground Changed
        /// </summary>
        private static void OnForegroundChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            SlotItemControl child = (SlotItemControl)depObj;
        }
    

        /// <summary>
        /// The IsSelected property that maintain the on/off state of this user control
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Gets or sets the IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// On IsSelected Changed
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            SlotItemControl child = (SlotItemControl)depObj;
        }
    }
}
