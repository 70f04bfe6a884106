/*
 * Chooses which nested parts may get toolpaths, runs their calculation, and provides stop, pause
 * and resume commands for it. CanBeExecuted and Execute both call GetCalcParts. It asks the
 * GetPartsToCalcMode event whether to scan every blank model or only the selection, and splits
 * parts into calculable and invalid lists. Execute then runs a fixed sequence: confirmation
 * dialogs, the part count limit, a fixture refresh, an optional project save, an optional
 * screenshot and optional document images in a new temp folder. Finally it calls
 * CalculationHandler.RunCalculation with the file, folder and part order it collected. Each return
 * in Execute is preceded by a FireCommandEnded call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using bridaLia.AppLogic;
using bridaLia.Controls.Calculation;
using Sylenix.AppBase;
using InfoBox;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using Sylenix.Utils;
using fmHyperDent.Commands;

namespace bridaLia.Commands
{
    public class RunCalculateToolpaths : Command
    {
        /// <summary>
        /// Only two distinct values exist; every other member is an alias equal to one of them, so
        /// a switch over the two covers every named member.
        /// </summary>
        public enum PartsToCalcMode
        {
            AllAvailable, ObjectSelection,
            All = AllAvailable, AllParts = AllAvailable, mpCalculateIncompleteParts = AllAvailable,
            Selected = ObjectSelection, mpCalculateLoadedAndSelectedParts = ObjectSelection, OnlyMarkedNotCalculatedParts = ObjectSelection
        }

        /// <summary>
        /// Subscribers decide the scan mode per context; with several subscribers, the value
        /// returned by the last one invoked wins, as usual for C# delegates with a return value.
        /// </summary>
        public delegate PartsToCalcMode GetPartsToCalcModeHandler(CommandContext cc);

        public static event GetPartsToCalcModeHandler GetPartsToCalcMode;

        /// <summary>
        /// Passed to RunCalculation. When false, Execute ends the command as soon as the
        /// calculation has started; when true, it falls through to the final FireCommandEnded.
        /// </summary>
        private bool mRunSynchron;
        public bool RunSynchron { get { return mRunSynchron; } set { mRunSynchron = value; } }

        private static LocString mLabel;

        /// <summary>
        /// Can be interrupted, but an interrupt does not cancel it, because mCancelOnInterrupt is
        /// false.
        /// </summary>
        public RunCalculateToolpaths()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("Form_Output_CalcToolPaths", "Calculate toolpaths");
            return mLabel;
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> ret = base.GetValidCommandsInContext(cc);

            return ret;
        }

        /// <summary>
        /// The checks run in order, and the first failure disables the command. A blank, a fixture
        /// and a machine must be selected, and at least one part must be calculable. No invalid
        /// part may be present: for example, one collision part among five selected disables it.
        /// With "forceSinglePartCalculation" on, exactly one part is required. If multiple
        /// calculations are not allowed, a running calculation also blocks it.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (cc.Blank_IsSelected() == false)
            {
                return false;
            }
            if (cc.Fixture_IsSelected() == false)
            {
                return false;
            }
            if (cc.Machine_IsSelected() == false)
            {
                return false;
            }
            List<NestedPart> invalidParts = null;
            List<NestedPart> calcParts = GetCalcParts(cc, out invalidParts);
            if (calcParts == null || calcParts.Count == 0)
            {
                return false;
            }
            if (invalidParts != null && invalidParts.Count > 0)
            {
                return false;
            }
            object value = AppGlobals.Instance().GetValue("forceSinglePartCalculation");
            if (value != null && (bool)value && calcParts.Count != 1)
            {
                return false;
            }
            if (Globals.GetInstance().allowMultipleCalculations == false &&
                IsCalculating())
            {
                return false;
            }
            return true;
        }

        public static bool IsCalculating()
        {
            // A missing handler counts as idle rather than as an error.
            if (CalculationHandler.Instance == null) return false;
            return CalculationHandler.Instance.IsCalculating();
        }

        /// <summary>
        /// Sorts every non-null part of every blank model into exactly one of three lists.
        /// Toolpaths or a system lock take precedence: such a part counts as already calculated
        /// even if it is not editable or has a collision. Unlike GetCalcParts, this ignores
        /// CalculationAllowed and the user lock. A null context or model yields three empty lists,
        /// never null.
        /// </summary>
        public static void GetCalcDependentParts(CommandContext cc,
            out List<NestedPart> partsAlreadyCalculated,
            out List<NestedPart> partsReadyToCalculate,
            out List<NestedPart> partsNotReadyToCalculate)
        {
            partsAlreadyCalculated = new List<NestedPart>();
            partsReadyToCalculate = new List<NestedPart>();
            partsNotReadyToCalculate = new List<NestedPart>();
            if (cc == null || cc.Model == null)
            {
                return;
            }

            for (uint i = 0; i < cc.Model.CountBlankmodels(); ++i)
            {
                BlankModel bm = cc.Model.GetBlankmodelAt(i);
                if (bm == null) continue;
                NestedPart[] parts = bm.GetParts();
                if (parts == null) continue;
                foreach (NestedPart p in parts)
                {
                    if (p == null) continue;
                    if (p.GetToolPathsExist() || p.GetSystemLocked())
                    {
                        partsAlreadyCalculated.Add(p);
                        continue;
                    }
                    if (cc.Model.CanEdit(p) == false || p.ProcessStatus == ProcessStatus.DENTAL_PROCESS_STATUS_COLLISION_DETECTED)
                    {
                        partsNotReadyToCalculate.Add(p);
                        continue;
                    }
                    partsReadyToCalculate.Add(p);
                }
            }
        }

        /// <summary>
        /// Defaults to AllAvailable when nobody has subscribed to GetPartsToCalcMode.
        /// </summary>
        public static PartsToCalcMode PartsToCalc(CommandContext cc)
        {
            PartsToCalcMode ret = PartsToCalcMode.AllAvailable;
            if (GetPartsToCalcMode != null) ret = GetPartsToCalcMode(cc);
            return ret;
        }

        /// <summary>
        /// Returns null, with invalidParts null, only if the mode is a cast integer outside the two
        /// defined values. Otherwise the helper chosen by PartsToCalc sets both outputs.
        /// </summary>
        public static List<NestedPart> GetCalcParts(CommandContext cc, out List<NestedPart> invalidParts)
        {
            invalidParts = null;
            switch (PartsToCalc(cc))
            {
                case PartsToCalcMode.AllAvailable:
                    return getCalcParts_AllAvailable(cc, out invalidParts);
                case PartsToCalcMode.ObjectSelection:
                    return getCalcParts_ObjectSelection(cc, out invalidParts);
            }
            return null;
        }

        /// <summary>
        /// Filters parts of every blank model in a fixed order. Parts with toolpaths or a system
        /// lock, or where calculation is not allowed, are skipped silently. Collision-detected or
        /// user-locked parts go to invalidParts; the rest are calculable. Example: A with
        /// toolpaths, B with a collision, C free gives calcParts [C] and invalidParts [B].
        /// </summary>
        private static List<NestedPart> getCalcParts_AllAvailable(CommandContext cc, out List<NestedPart> invalidParts)
        {
            invalidParts = new List<NestedPart>();
            if (cc == null)
            {
                return null;
            }
            List<NestedPart> calcParts = new List<NestedPart>();
            // With a context but no model, both lists come back empty rather than null.
            if (cc == null || cc.Model == null)
            {
                return calcParts;
            }
            for (uint i = 0; i < cc.Model.CountBlankmodels(); ++i)
            {
                BlankModel bm = cc.Model.GetBlankmodelAt(i);
                if (bm == null) continue;
                NestedPart[] parts = bm.GetParts();
                if (parts == null) continue;
                foreach (NestedPart p in parts)
                {
                    if (p == null) continue;
                    if (p.GetToolPathsExist() || p.GetSystemLocked())
                    {
                        continue;
                    }
                    if (p.CalculationAllowed == false)
                    {
                        continue;
                    }
                    if (p.ProcessStatus == ProcessStatus.DENTAL_PROCESS_STATUS_COLLISION_DETECTED)
                    {
                        invalidParts.Add(p);
                        continue;
                    }
                    if (p.GetUserLocked())
                    {
                        invalidParts.Add(p);
                        continue;
                    }
                    calcParts.Add(p);
                }
            }
            return calcParts;
        }

        private static List<NestedPart> getCalcParts_ObjectSelection(CommandContext cc, out List<NestedPart> invalidParts)
        {
            // With a null context, both the result and invalidParts are null, unlike the all-parts
            // variant, which still gives an empty invalid list.
            invalidParts = null;
            if (cc == null)
            {
                return null;
            }
            invalidParts = new List<NestedPart>();
            List<NestedPart> calcParts = new List<NestedPart>();
            // Only the selected nested parts are considered. A null selection yields two empty
            // lists, which makes CanBeExecuted return false.
            List<NestedPart> selectedParts = cc.AtLeastOneObjectSelected<NestedPart>();
            if (selectedParts != null)
            {
                foreach (NestedPart p in selectedParts)
                {
                    if (p == null) continue;
                    // The same filter order as the all-parts variant, so both modes classify a
                    // given part identically.
                    if (p.GetToolPathsExist() || p.GetSystemLocked())
                    {
                        continue;
                    }
                    if (p.CalculationAllowed == false)
                    {
                        continue;
                    }
                    if (p.ProcessStatus == ProcessStatus.DENTAL_PROCESS_STATUS_COLLISION_DETECTED)
                    {
                        invalidParts.Add(p);
                        continue;
                    }
                    if (p.GetUserLocked())
                    {
                        invalidParts.Add(p);
                        continue;
                    }
                    calcParts.Add(p);
                }
            }
            return calcParts;
        }

        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // Repeats the availability check just before execution, because state may have changed
            // since the command was offered.
            if (CanBeExecuted(cc) == false)
            {
                return false;
            }
            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                //local variable
                var logger = new Logger("bridaLia.Commands.RunCalculateToolpaths.Execute");
                logger.Log_Trace("Begin - RunCalculateToolPaths.Execute()");
                hyperDENT.refreshLC(cc.Model);

                AppGlobals globals = AppGlobals.Instance();
                List<NestedPart> invalidParts = null;
                // Recomputed here rather than reused from CanBeExecuted, so it reflects the
                // current selection and part states.
                List<NestedPart> calcParts = GetCalcParts(cc, out invalidParts);

                if (calcParts != null)
                {
                    foreach (NestedPart p in calcParts)
                    {
                        if (p == null) continue;

                        // The first part found with toolpaths triggers a single question. Yes
                        // stops the scan and continues with the whole list; No ends the command
                        // and returns false.
                        if (p.GetToolPathsExist())
                        {
                            if (CustomMessageBox.ShowMessageBox(
                                MultiLanguageUtil.TranslateStringID("Command_Calc_Msg_PartWToolpaths", "One or more parts in the selection already have toolpaths and will not be calculated. Continue anyway?"),
                                MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                                InformationBoxButtons.YesNo,
                                InformationBoxIcon.Warning) == InformationBoxResult.Yes)
                            {
                                break;
                            }
                            FireCommandEnded();
                            return false;
                        }
                    }
                }

                // The warning dialog appears only when the setting is on and at least one part has
                // messages. It embeds a PartMessageControl listing them, and any answer other than
                // Yes cancels.
                object value = AppGlobals.Instance().GetValue("showPartWarningsCalculation");
                if ((value != null) &&
                    (bool)value)
                {
                    if (PartMessageViewModel.HasMessagesToShow(calcParts))
                    {
                        PartMessageControl view = new PartMessageControl(calcParts);
                        view.Height = 90.0;
                        view.HorizontalAlignment = HorizontalAlignment.Stretch;
                        view.VerticalAlignment = VerticalAlignment.Stretch;
                        if (CustomMessageBox.ShowMessageBox(
                            MultiLanguageUtil.TranslateStringID("Form_Dialog_PartSelectionMessages_CalcWarning", "The selected parts have warnings attached. Do you want to start the tool path calculation anyway?"),
                            MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                            InformationBoxButtons.YesNo,
                            InformationBoxResult.Yes,
                            InformationBoxIcon.Warning,
                            view) != InformationBoxResult.Yes)
                        {
                            logger.Log_Trace("RunCalculateToolpaths.Execute() - FireCommandEnded");
                            FireCommandEnded();
                            return false;
                        }
                    }
                }

                string errMsg = string.Empty;
                // The limit is checked against the blank model of the global command context, not
                // the cc argument; a null list counts as zero parts.
                if (!CheckForPartCountLimit(Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true), calcParts == null ? 0 : calcParts.Count, out errMsg))
                {
                    // Exceeding the limit is not fatal: the user can confirm and continue, and
                    // only a non-Yes answer ends the command.
                    if (CustomMessageBox.ShowMessageBox(errMsg, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.YesNo, InformationBoxResult.Yes, InformationBoxIcon.Warning) != InformationBoxResult.Yes)
                    {
                        logger.Log_Trace("RunCalculateToolpaths.Execute() - FireCommandEnded");
                        FireCommandEnded();
                        return false;
                    }
                }

                FixtureHandler.FixtureChanged(cc.Model != null && cc.Model.GetFixture() != null ? cc.Model.GetFixture() : null);

                // Only the stored value 3 triggers a project save before calculating; the value is
                // cast to int.
                value = AppGlobals.Instance().GetValue("savemodelauto");
                if (value != null && (int)value == 3)
                {
                    logger.Log_Trace("Begin - ProjectSave");
                    ProjectSave projSave = new ProjectSave();
                    projSave.Execute(cc);
                    logger.Log_Trace("End - ProjectSave");
                }

                // The blank models holding the calculated parts feed both the screenshot and the
                // per-blank document images below.
                List<BlankModel> bmsToCalc = cc.GetBlankModelsFromParts(calcParts);

                string screenshotFn = string.Empty;
                string printFolderName = string.Empty;

                try
                {
                    // The screenshot is optional. Any exception in this block is shown and logged,
                    // and the calculation still proceeds with an empty screenshot file name.
                    bool createScreenshot = false;

                    if (globals.GetValue("screenshotbeforecalc") != null)
                    {
                        createScreenshot = (bool)globals.GetValue("screenshotbeforecalc");
                    }

                    if (createScreenshot && cc.Scene != null)
                    {
                        // Missing width or height settings fall back to 800 pixels each.
                        int screenShotWidth = 800;
                        if (globals.GetValue("screenshotwidth") != null)
                        {
                            screenShotWidth = (int)globals.GetValue("screenshotwidth");
                        }

                        int screenShotHeight = 800;
                        if (globals.GetValue("screenshotheight") != null)
                        {
                            screenShotHeight = (int)globals.GetValue("screenshotheight");
                        }

                        fmInterfaceBase.Interaction.Size sz = new fmInterfaceBase.Interaction.Size(screenShotWidth, screenShotHeight);

                        // The offscreen frame buffer lives only inside this using block. Resized
                        // afterwards applies the control's own width and height again so the view
                        // returns to its on-screen size.
                        using (cc.Controller.CreateFrameBuffer(sz))
                        {
                            cc.Controller.ResizeOffscreen(sz);

                            logger.Log_Trace("Begin - Save Screenshot");

                            fmHyperDent.Commands.CreateProjectScreenshotFile createProjectScreenShot = new fmHyperDent.Commands.CreateProjectScreenshotFile(bmsToCalc, globals);
                            if (createProjectScreenShot != null)
                            {
                                if (createProjectScreenShot.Execute(cc))
                                {
                                    screenshotFn = createProjectScreenShot.FileName;
                                }
                            }
                            logger.Log_Trace("End - Save Screenshot");
                            cc.Controller.Resized(new fmInterfaceBase.Interaction.Size((int)cc.Controller.ControlWidth, (int)cc.Controller.ControlHeight));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log_Trace("Catch block reached: " + ex.Message);
                    LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                    CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                }

                List<NestedPart> partsOrdered = new List<NestedPart>();

                try
                {
                    bool docOutAutoBeforeCalc = false;
                    bool printAutoAfterCalc = false;
                    object prop = globals.GetValue("docOutAutoBeforeCalc");
                    if (prop != null)
                    {
                        docOutAutoBeforeCalc = (bool)prop;
                    }
                    prop = globals.GetValue("printAutoAfterCalc");
                    if (prop != null)
                    {
                        printAutoAfterCalc = (bool)prop;
                    }

                    // Document images are produced when either the "before calculation" or the
                    // "print after calculation" setting is on.
                    if (docOutAutoBeforeCalc || printAutoAfterCalc)
                    {
                        printFolderName = string.Empty;
                        string printFolderFolderName = string.Empty;

                        string tempFolder = Sylenix.Utils.Global.SystemTempDir();
                        if (System.IO.Directory.Exists(tempFolder))
                        {
                            // Folder names come from the CRC32 of a new GUID string, retried until
                            // an unused name is found. If the system temp directory does not
                            // exist, printFolderName stays empty and images are saved under bare
                            // file names.
                            do
                            {
                                uint crc = Sylenix.Utils.Crc32.Crc32FromString(System.Guid.NewGuid().ToString());
                                string name = crc.ToString();
                                printFolderFolderName = System.IO.Path.Combine(tempFolder, name + @"\");
                            } while (System.IO.Directory.Exists(printFolderFolderName));

                            System.IO.Directory.CreateDirectory(printFolderFolderName);
                        }

                        printFolderName = printFolderFolderName;

                        fmPrintDocument.DentalPrintData data = fmHyperDent.AppLogic.CalcInfoConverter.GetDentalPrintData();
                        // Sets the print mode to selected parts only, so each image covers the
                        // parts being calculated.
                        data.PartMode = fmPrintDocument.DentalPrintData.PrintPartMode.Printpartmode_onlyselected;

                        if (bmsToCalc != null)
                        {
                            foreach (BlankModel bm in bmsToCalc)
                            {
                                if (bm == null) { continue; }

                                System.Drawing.Bitmap bmp = null;

                                List<BlankModel> singleBm = new List<BlankModel>() { bm };
                                // Collects the calculated parts that belong to this blank, so each
                                // image shows only its own blank and those parts.
                                List<NestedPart> singleSelectedParts = new List<NestedPart>();
                                NestedPart[] bmParts = bm.GetParts();
                                if (bmParts != null)
                                {
                                    List<NestedPart> bmPartsNet = new List<NestedPart>(bmParts);
                                    foreach (NestedPart p in calcParts)
                                    {
                                        if (p != null && bmPartsNet.Contains(p))
                                        {
                                            singleSelectedParts.Add(p);
                                        }
                                    }
                                }

                                BlankImageData blkImgDataloc = CalcInfoConverter.GetBlankImageDataFromModel(cc.Model, singleBm, true);

                                using (BlankImageCreator fc = new BlankImageCreator(data, blkImgDataloc, singleBm, singleSelectedParts))
                                {
                                    bmp = fc.CreateBlankImage();
                                    // The part order is taken from the first blank whose creator
                                    // yields a non-empty order; later blanks do not change it.
                                    if (partsOrdered.Count == 0 && fc.PartsOrdered != null)
                                    {
                                        partsOrdered.AddRange(fc.PartsOrdered);
                                    }
                                }
                                if (bmp != null)
                                {
                                    // Slot 0 writes documentImage.png. Other slots get a two-digit
                                    // suffix: slot 3 gives documentImage_03.png, slot 12 gives
                                    // documentImage_12.png.
                                    string fn = bm.FixtureSlotIdx == 0 ? System.IO.Path.Combine(printFolderName, "documentImage.png") :
                                        System.IO.Path.Combine(printFolderName, string.Format("documentImage_{0:00}.png", bm.FixtureSlotIdx));
                                    bmp.Save(fn);

                                    bmp.Dispose();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log_Trace("Catch block reached: " + ex.Message);
                    LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                    CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                }

                try
                {
                    // RunCalculation receives the parts together with the screenshot file, print
                    // folder and part order gathered above. A false result ends the command with
                    // false.
                    if (!CalculationHandler.Instance.RunCalculation(cc, calcParts, mRunSynchron, screenshotFn, printFolderName, partsOrdered))
                    {
                        FireCommandEnded();
                        return false;
                    }
                    if (!mRunSynchron)
                    {
                        FireCommandEnded();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    logger.Log_Trace("Catch block reached: " + ex.Message);
                    LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                    CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                    FireCommandEnded();
                    return true;
                }
                logger.Log_Trace("End of method");
            }
            catch (Exception ex)
            {
                LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
            // Reached after synchronous runs and outer caught errors; paths that already fired
            // FireCommandEnded return earlier.
            FireCommandEnded();
            return true;
        }

        /// <summary>
        /// Method that checks whether the number of parts to be calculated exceeds the limit that is set.
        /// </summary>
        /// <param name="blankModel">
        /// The chosen blank.
        /// </param>
        /// <param name="partsToBeCalculatedCount">
        /// The amount of parts that will be calculated.
        /// </param>
        /// <param name="message">
        /// The message that will be displayed when the limit is exceeded.
        /// </param>
        /// <returns>
        /// False if the limit check is enabled and the number of parts to be calculated is greater than the limit, otherwise true.
        /// </returns>
        public static bool CheckForPartCountLimit(BlankModel blankModel, int partsToBeCalculatedCount, out string message)
        {
            message = string.Empty;

            object value = null;
            var globals = Sylenix.AppBase.Application.Instance?.AppSettings;
            value = globals.GetValue("limitUncalculatedParts");
            bool checkPartCountLimit = value != null ? (bool)value : false;
            value = globals.GetValue("limitUncalculatedPartsCount");
            int partsCountLimit = value != null ? (int)value : 3;
            if (checkPartCountLimit && partsToBeCalculatedCount > partsCountLimit)
            {
                LocString errMsg = new LocString("Form_CheckForPartCountLimit_OnlyXPartsCanBeCalculated", "Only [p1] part(s) can be calculated at the same time due to limitation.\nContinue anyway?");
                errMsg.InsertParameter("p1", partsCountLimit);
                message = errMsg.GetString();
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Enabled while a calculation is running or suspended; Execute cancels all calculations
    /// through the handler.
    /// </summary>
    public class StopCalculation : Command
    {
        private static LocString mLabel;

        public StopCalculation()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("General_Stop", "Stop");
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            if (CalculationHandler.Instance == null) return false;

            CalculationStatus status = CalculationHandler.Instance.CalcStatus;
            if (status == CalculationStatus.DENTAL_CALCSTATUS_CALCULATING ||
                status == CalculationStatus.DENTAL_CALCSTATUS_CALCULATING_SUSPENDED)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Errors from cancelling are shown to the user. The command always ends and returns true.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                CalculationHandler.Instance.CancelCalculations();
            }
            catch (Exception ex)
            {
                LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>
    /// Enabled in the same two states as stop, so it stays available while already suspended.
    /// </summary>
    public class PauseCalculation : Command
    {
        private static LocString mLabel;

        public PauseCalculation()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("General_Pause", "Pause");
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            if (CalculationHandler.Instance == null) return false;

            CalculationStatus status = CalculationHandler.Instance.CalcStatus;
            if (status == CalculationStatus.DENTAL_CALCSTATUS_CALCULATING ||
                status == CalculationStatus.DENTAL_CALCSTATUS_CALCULATING_SUSPENDED)
            {
                return true;
            }
            return false;
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                // Suspends through the handler's Calculator. As with stop, an error is shown and
                // the command still ends with true.
                CalculationHandler.Instance.Calculator.SuspendCalculations();
            }
            catch (Exception ex)
            {
                LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>
    /// Enabled only while the calculation is suspended, making it the counterpart to
    /// PauseCalculation.
    /// </summary>
    public class ResumeCalculation : Command
    {
        private static LocString mLabel;

        public ResumeCalculation()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("General_Resume", "Resume");
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            if (CalculationHandler.Instance == null) return false;
            if (CalculationHandler.Instance.CalcStatus == CalculationStatus.DENTAL_CALCSTATUS_CALCULATING_SUSPENDED)
            {
                return true;
            }
            return false;
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                CalculationHandler.Instance.Calculator.ResumeCalculations();
            }
            catch (Exception ex)
            {
                LocString titleLoc = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, titleLoc.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
            FireCommandEnded();
            return true;
        }
    }
}
