/*
 * Replaces the selection with the user-defined area (UDA) prep lines of one category chosen by the
 * user. Execute gathers UDA lines from every selected part and from the parts of every selected
 * prep line. It then shows a modal list box inside a CustomMessageBox. The first entry is Select
 * all, followed by the category mappings when any UDA mapping exists, or otherwise by the distinct
 * category numbers of the gathered lines. On OK the selection is cleared and refilled with the
 * matching lines; on Cancel it stays as it was. Selection changes are unlocked and change events
 * are muted only while Execute runs, and both flags are restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Sylenix.Utils;
using Sylenix.Dental;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.AppLogic;
using fmWPFBase.Utilities;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = InfoBox.InformationBox;
using InfoBox;
using Sylenix.Graphics;
namespace bridaLia.Commands
{
    /// <summary>
    /// Filters in the UDAs and selects them.
    /// </summary>
    public class SelectUDAsByCategoryWPF : Command
    {
        #region Data members
        /// <summary>
        /// Label shared by all instances, built on the first GetLabel call.
        /// </summary>
        private static LocString mLabel;
        #endregion

        #region Ctor
        public SelectUDAsByCategoryWPF() 
            : base()
        {
            commandMessage.UpdateImmediately = false;
            commandMessage.MessageType = CommandMessage.MessageTypeEnum.NOTHING;
        }
        #endregion


        #region Class methods
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new LocString("Menu_Part_SelectUDAsByCategory", 
                    "Select user-defined areas by category");
            return mLabel;
        }

        /// <summary>
        /// The context is not read; the icon name is fixed.
        /// </summary>
        public static string GetIconName(CommandContext cc)
        {
            return "SelectUDAsByCategory";
        }

        /// <summary>
        /// True as soon as one selected NestedPart owns a UDA prep line, or one selected PrepLine
        /// is itself a UDA. A null context, or no such object, gives false.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (cc == null)
                return false;

            // NestedPart + UDA or UDA alone
            List<NestedPart> parts = cc.AtLeastOneFreeObjectSelected<NestedPart>();
            if (!(parts == null))
            {
                foreach (NestedPart part in parts)
                {
                    PrepLine[] pls = part?.Part?.GetPrepLines();
                    if (pls != null)
                    {
                        foreach (PrepLine pl in pls)
                        {
                            if (pl != null && pl.Type == PrepLineType.UDA)
                                return true;
                        }
                    }
                }
            }
            // Selected prep lines count here only when they are UDAs themselves, while Execute
            // also gathers the other UDA lines of their parts.
            List<PrepLine> model_prepLines = cc.AtLeastOneFreeObjectSelected<PrepLine>();
            if (!(model_prepLines == null))
            {
                foreach (PrepLine prepLine in model_prepLines)
                {
                    if (prepLine != null && prepLine.Type == PrepLineType.UDA)
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region overloaded methods
        /// <summary>
        /// Start selection.
        /// </summary>
        public override bool PreExecute(CommandContext cc)
        {
            // The command only starts when CanBeExecuted holds.
            if (!CanBeExecuted(cc))
                return false;
            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
        }

        /// <summary>
        /// Translated on each read. The same text is the first list entry, and the chosen entry is
        /// compared against it to detect Select all.
        /// </summary>
        private string SelectAll
        {
            get { return MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_SelAll", "Select all"); }
        }


        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks whose source is a TextBlock count, as on a displayed entry;
            // double-clicks on other parts of the list are ignored.
            if (!(e.OriginalSource is TextBlock))
                return;
            
            ListBox lb = sender as ListBox;
            if (lb == null)
                return;

            // Closes the dialog that contains the list with Ok, as if the OK button were pressed.
            CustomMessageBox msgbox = VisualUtil.TryFindParent<CustomMessageBox>(lb);
            if (msgbox != null)
                msgbox.CloseDown(InformationBoxResult.Ok);
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            // Without a context or a selection, the command ends at once and reports failure.
            if (cc == null || cc.Selection == null)
            {
                FireCommandEnded();
                return false;
            }

            // Kept so the finally block can restore the lock state the selection had before.
            bool selectionDisabled = cc.Selection.DisableChanges;

            try
            {
                List<PrepLine> prepLines = new List<PrepLine>();

                // NestedPart + UDA or UDA alone
                List<NestedPart> parts = cc.AtLeastOneFreeObjectSelected<NestedPart>();
                if (!(parts == null || parts.Count <= 0))
                {
                    foreach (NestedPart part in parts)
                    {
                        PrepLine[] pls = part?.Part?.GetPrepLines();
                        if (pls != null)
                        {
                            foreach (PrepLine pl in pls)
                            {
                                // The Contains check keeps each line once when it is reached
                                // through several selected objects.
                                if (pl != null && pl.Type == PrepLineType.UDA
                                    && !prepLines.Contains(pl))
                                    prepLines.Add(pl);
                            }
                        }
                    }
                }
                List<PrepLine> model_prepLines = cc.AtLeastOneFreeObjectSelected<PrepLine>();
                if (!(model_prepLines == null || model_prepLines.Count <= 0))
                {
                    foreach(PrepLine prepLine in model_prepLines)
                    {
                        // For a selected prep line, every UDA line of its part is gathered, not
                        // only the selected one.
                        PrepLine[] pls = prepLine?.Part?.GetPrepLines();
                        if (pls != null)
                        {
                            foreach (PrepLine pl in pls)
                            {
                                if (pl != null && pl.Type == PrepLineType.UDA
                                    && !prepLines.Contains(pl))
                                    prepLines.Add(pl);
                            }
                        }
                    }
                }

                // The selection is unlocked so Clear and Add below can change it, and change
                // events stay muted until the finally block.
                cc.Selection.DisableChanges = false;
                cc.Selection.EnableSelectionChangedEvent = false;

                // Who wants to decide if the MappingSet or the PrepLine Attributes shall be used?
                CategoryMappingSet set = new CategoryMappingSet();
                // True when either UDA or UDANoPattern mappings exist. The list then shows the
                // mappings of both types, in that order.
                bool set_hasBoth = set.HasMapping(CategoryMappingType.UDA)
                    || set.HasMapping(CategoryMappingType.UDANoPattern);
                List<CategoryMapping> umaps = new List<CategoryMapping>();
                if (set_hasBoth)
                {
                    CategoryMapping[] maps1 = set.GetAll(CategoryMappingType.UDA);
                    CategoryMapping[] maps2 = set.GetAll(CategoryMappingType.UDANoPattern);
                    if (maps1 != null)
                        umaps.AddRange(maps1);
                    if (maps2 != null)
                        umaps.AddRange(maps2);
                }

                // Start selection dialog
                List<int> filterPossibleCategories = new List<int>();
                List<Object> lbitems = new List<Object>();
                lbitems.Add(SelectAll);
                // With mappings, each non-null mapping becomes an entry even if no gathered line
                // has its number. Without them, each distinct category number of the gathered
                // lines appears once. Example: lines with categories 2, 5, 2 give the entries
                // Select all, 2, 5.
                if(set_hasBoth)
                {
                    foreach (CategoryMapping map in umaps)
                    {
                        if (map != null)
                        {
                            if (!filterPossibleCategories.Contains(map.Number))
                                filterPossibleCategories.Add(map.Number);
                            lbitems.Add(map);
                        }
                    }
                } else
                {
                    foreach (PrepLine prepLine in prepLines)
                    {
                        if (prepLine == null)
                            continue;
                        if (!filterPossibleCategories.Contains(prepLine.Category))
                        {
                            filterPossibleCategories.Add(prepLine.Category);
                            lbitems.Add(prepLine.Category);
                        }
                    }
                }

                ListBox lb = new ListBox();
                lb.Height = 120;
                lb.Margin = new Thickness(0);
                lb.HorizontalAlignment = HorizontalAlignment.Stretch;
                lb.VerticalAlignment = VerticalAlignment.Stretch;
                foreach (Object o in lbitems)
                    lb.Items.Add(o);
                // Select all is preselected, so pressing OK without choosing selects every
                // gathered line.
                lb.SelectedIndex = 0;
                lb.MouseDoubleClick += OnMouseDoubleClick;

                if (CustomMessageBox.ShowMessageBox(GetLabel(cc).GetString(),
                        Globals.GetInstance()?.TranslatedAppName,
                        InformationBoxButtons.OkCancel, InformationBoxIcon.Question,
                        lb, Globals.GetInstance()?.GetResource("ContentMessageBoxStyle") as Style)
                        == InformationBoxResult.Ok)
                    {
                    // On OK the old selection is dropped first, and only gathered lines are added
                    // back.
                    cc.Selection.Clear();
                    bool selectall = false;
                    if(lb.SelectedItem != null)
                    {
                        if (lb.SelectedItem is String)
                            selectall = ((String)lb.SelectedItem).Equals(SelectAll);
                    }

                    // nr starts at 1 and takes the Number of a chosen mapping or the chosen int.
                    // Example: choosing a mapping with Number 3 selects the gathered lines whose
                    // Category is 3. Choosing Select all adds every line regardless of nr.
                    int nr = 1;
                    CategoryMapping crm = lb.SelectedItem as CategoryMapping;
                    if (crm != null)
                        nr = crm.Number;
                    else
                    {
                        if (lb.SelectedItem is int value1)
                            nr = value1;
                    }

                    foreach (PrepLine prepLine in prepLines)
                    {
                        if (selectall || prepLine.Category == nr)
                            cc.Selection.Add(prepLine);
                    }
                }
                lb.MouseDoubleClick -= OnMouseDoubleClick;
            }
            catch(Exception e)
            {
                // Events are switched back on before the error box is shown; the finally block
                // restores both flags afterwards as well.
                cc.Selection.EnableSelectionChangedEvent = true;
                LocString locTitle = new LocString("Msg_Title_Error", "Error");
                fmInterfaceBase.Globals.ShowMessageBox(e.Message,
                    locTitle.GetString(), InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);
                // An error ends the command and reports failure.
                FireCommandEnded();
                return false;
            }
            finally
            {
                cc.Selection.EnableSelectionChangedEvent = true;
                // Runs on success, on failure and after Cancel, restoring the saved lock state.
                cc.Selection.DisableChanges = selectionDisabled;
            }
            // Ends the command whether the user chose OK or Cancel.
            FireCommandEnded();
            return true;
        }
        #endregion
    }
}
