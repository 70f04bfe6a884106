using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sylenix.Utils;
using fmInterfaceBase.Commands;

namespace bridaLia
{
    public partial class bridaLiaWindow
    {
        private Border mDeactivationMask;

        /// <summary>
        /// Covers the window's views with a dark mask that blocks their input, or removes it; the operation panel
        /// stays usable, so the next step can begin (a cancel that leaves no content deactivates the empty view).
        /// </summary>
        public override void ShowDeactivationMask(bool show)
        {
            Panel container = GetViewContainer() as Panel;
            if (container == null)
                return;
            if (mDeactivationMask == null)
            {
                mDeactivationMask = new Border { Background = new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)) };
                Grid.SetRowSpan(mDeactivationMask, 99);
                Grid.SetColumnSpan(mDeactivationMask, 99);
            }
            container.Children.Remove(mDeactivationMask);
            if (show)
                container.Children.Add(mDeactivationMask);
        }

        /// <summary>
        /// Opens the project once the window is idle and then calls callback(arg, file, success);
        /// returns whether the loading was started.
        /// </summary>
        public bool StartSingleProjectLoading(string file, Delegate callback, object arg)
        {
            if (string.IsNullOrEmpty(file))
                return false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowDeactivationMask(true);
                bool success = false;
                try
                {
                    success = OpenModelWithoutZoomOut(file);
                }
                finally
                {
                    ShowDeactivationMask(false);
                    callback?.DynamicInvoke(arg, file, success);
                }
            }));
            return true;
        }

        /// <summary>
        /// Opens the first slot's project and loads the other slots' blanks once the window is idle,
        /// then calls callback(arg, slots, success).
        /// </summary>
        public bool StartMultiProjectLoading(List<SlotDBData> slots, Delegate callback, object arg)
        {
            if (slots == null || slots.Count == 0)
                return false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowDeactivationMask(true);
                bool success = true;
                try
                {
                    for (int i = 0; i < slots.Count && success; i++)
                        success = i == 0 ? OpenModelWithoutZoomOut(slots[i].Path) : LoadBlank(slots[i].Path, slots[i].Pos);
                }
                finally
                {
                    ShowDeactivationMask(false);
                    callback?.DynamicInvoke(arg, slots, success);
                }
            }));
            return true;
        }

        /// <summary>Shows the whole loaded project when the loading succeeded.</summary>
        public void OnProjectLoadingFinished(object result, bool finishedOk)
        {
            if (finishedOk)
                CommandHandler.GetInstance()?.CommandExe(new ZoomAll());
        }
    }
}
