using System;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;
using fmHyperDentExpress.Companion;



namespace dorviTor.Commands
{
    /// <summary>
    /// Base command for switching part preparation to a mode given by a mode key and an optional
    /// sub-key. Subclasses only fix those keys.
    /// </summary>
    public class SetPrepareMode : InstantCommand
    {
        /// <summary>
        /// Handler for switching the prepare step to the given mode.
        /// </summary>
        /// <param name="modeKey">The key of the prepare mode.</param>
        /// <param name="subKey">The sub-key of the mode (e.g. the type of feature curve), or empty.</param>
        public delegate bool SetToPrepareModeHandler(string modeKey, string subKey);

        ///<summary>
        ///Occurs when a prepare step is active and has to switch to the given mode.
        ///</summary>
        public static event SetToPrepareModeHandler SetToPrepareMode;

        readonly string mModeKey;
        readonly string mSubKey;

        /// <summary>
        /// Constructor of the class 'SetPrepareMode'
        /// </summary>
        public SetPrepareMode() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor of the class 'SetPrepareMode'
        /// </summary>
        /// <param name="modeKey"></param>
        public SetPrepareMode(string modeKey) : this(modeKey, string.Empty)
        {
        }

        /// <summary>
        /// Constructor of the class 'SetPrepareMode'
        /// </summary>
        public SetPrepareMode(string modeKey, string subKey) : base()
        {
            mModeKey = modeKey;
            mSubKey = subKey;
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary>
        /// Determines whether this command can be executed within the given context. Returns true if exactly one free nested part 
        /// or part info is selected or focused, false otherwise.
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (cc is null) 
            {
                return false;
            }

            // The command is enabled when exactly one free nested part or part info is selected or
            // focused.
            return
                cc.IsExactlyOneFreeObjectSelected<NestedPart>() ||
                cc.IsExactlyOneFreeObjectFocused<NestedPart>() ||
                cc.IsExactlyOneFreeObjectSelected<PartInfoEntity>() ||
                cc.IsExactlyOneFreeObjectFocused<PartInfoEntity>();
        }

        /// <summary>
        /// Returns true, as this command can always be executed.
        /// </summary>
        /// <returns></returns>
        public static bool CanAlwaysBeExecuted()
        {
            return true;
        }

        /// <summary>
        /// Method called before this command will be executed. The method returns false if an error occured so that no further commands are being processed.
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override bool PreExecute(CommandContext cc)
        {
            // The context is stored for later use.
            mCc = cc;
            return base.PreExecute(cc);
        }

        /// <summary>
        /// Method called after this command was executed.
        /// </summary>
        /// <param name="cc"></param>
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        /// <summary>
        /// Executes the command. It returns true if the execution was successful, otherwise false. In general, commands which were successfully executed 
        /// are pushed on the UndoStack and are therewith undoable.
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                //determine, if we are in a prepare step or a preparePartNested step
                bool
                mismatch = false;

                // This uses the current step, not the inclusive one that the command permission
                // check uses.
                WizardStep
                wizardStep = WizardStepManager.Instance?.WizardStep_Current;

                if (wizardStep is null is false)
                {
                    // Being already in a prepare step means the step is only told to change mode,
                    // and no step switch takes place.
                    mismatch = 
                    wizardStep == WizardStep_Prepare.Instance           ||
                    wizardStep == WizardStep_PrepareInqueue.Instance    ||
                    wizardStep == WizardStep_PreparePartNested.Instance;
                }

                bool
                result;
                
                if (mismatch)
                {
                    //we have to signal the prepare wizardstep to change the ribbon header
                    result = SetToPrepareMode?.Invoke(mModeKey, mSubKey) ?? false;
                }
                else
                {
                    // Both keys are stored on the step before the switch so the nested-part step
                    // can read the mode it should open in.
                    WizardStep_PreparePartNested.Instance.FeatureDataObjects = new System.Collections.Generic.List<object>() { mModeKey, mSubKey };
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_PreparePartNested.ID, WizardStep_PreparePartNested.Instance.FeatureDataObjects);
                    result = true;
                }

                //fire end
                FireCommandEnded();

                //return
                return result;
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }
        }
    }
}
