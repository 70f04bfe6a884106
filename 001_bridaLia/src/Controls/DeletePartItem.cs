/*
 * Deletes the part bound to a WPF menu item from the input queue once the user confirms a Yes/No
 * warning, then passes that part to the static PartItemDeletedEvent. MItem must be set before
 * Execute runs, and its DataContext must be a PartItem; otherwise Execute only ends the command.
 * The static helpers supply the label, the icon name and the executability check, and both checks
 * allow execution.
 */
using bridaLia.DataBinding;
using System;
using System.Linq;
using System.Text;
using Sylenix.Dental;
using InfoBox;

using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    public class DeletePartItem : fmInterfaceBase.Commands.Command
    {
        #region Helper Classes

        #region EventArgs

        /// <summary>
        /// Signature of PartItemDeletedEvent; the handler receives the part that has just been
        /// removed from the queue.
        /// </summary>
        public delegate void PartItemDeletedHandler(PartItem pItem);

        #endregion

        #endregion

        #region Members

        /// <summary>
        /// Static, so a handler added here hears deletions from every DeletePartItem instance and
        /// stays attached until it is removed.
        /// </summary>
        public static event PartItemDeletedHandler PartItemDeletedEvent;

        /// <summary>
        /// Menu item whose DataContext names the part to delete; Execute reads it, so it must be
        /// assigned before the command runs.
        /// </summary>
        private System.Windows.Controls.MenuItem mMItem;

        /// <summary>
        /// Created on the first GetLabel call and then shared by all instances.
        /// </summary>
        private static Sylenix.Utils.LocString mLabel;

        #endregion

        #region Construction
        public DeletePartItem() { }

        #endregion

        #region Properties

        public System.Windows.Controls.MenuItem MItem
        {
            get { return mMItem; }
            set { mMItem = value; }

        }

        #endregion

        #region Public Methods
        public static bool CanAlwaysBeExecuted()
        {
            return true;
        }

        public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("General_Delete", "Delete");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "delete";
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        #endregion 

        #region
        /// <summary>
        /// CanBeExecuted returns true for any context, so PreExecute always lets execution go
        /// ahead.
        /// </summary>
        public override bool PreExecute(CommandContext cc)
        {

            if (!CanBeExecuted(cc))
            {
                return false;
            }
            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        /// <summary>
        /// Returns true when nothing suitable is bound or the part was deleted, and false only when
        /// the user answers No. FireCommandEnded is called on each of the three paths.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            if (this.MItem != null)
                if (this.MItem.DataContext != null)
                {
                    PartItem _pItem = this.MItem.DataContext as PartItem;
                    if (_pItem != null)
                    {
                        // show warning
                        Sylenix.Utils.LocString locString_delete =
                            new Sylenix.Utils.LocString("Form_Dialog_LoadPart_Delete",
                            string.Format("Delete part '{0}' from input queue?", _pItem.PartName));
                        // The default text already contains the name; the name is also bound to
                        // parameter p1 for the localized text.
                        locString_delete.InsertParameter("p1", _pItem.PartName);
                        Sylenix.Utils.LocString locString_warning =
                            new Sylenix.Utils.LocString("Msg_Title_Warning", "Warning");

                        InformationBoxResult _ret =
                            InfoBox.CustomMessageBox.ShowMessageBox
                                (locString_delete.GetString(),
                                 new object[] { locString_warning.GetString(),
                                                InformationBoxButtons.YesNo,
                                                InformationBoxIcon.Warning});
                        // Any answer other than Yes, including closing the box, leaves the part in
                        // the queue.
                        if (_ret == InfoBox.InformationBoxResult.Yes)
                        {
                            // The part file is removed from the new-parts list of a fresh
                            // PartStatusManager before subscribers are told.
                            new PartStatusManager().DeleteFromNew(_pItem.PartFile);

                            if (PartItemDeletedEvent != null)
                            {
                                PartItemDeletedEvent(_pItem);
                            }

                            this.FireCommandEnded();
                            return true;
                        }
                        else
                        {
                            this.FireCommandEnded();
                            return false;
                        }
                    }
                }
            this.FireCommandEnded();
            return true;
        }
        #endregion

    }
}
