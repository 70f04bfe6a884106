/*
 * Decides whether a command type may run in the current wizard step by passing one flag through
 * seven rule methods in a fixed order. The flag starts true. Each rule method writes it only when
 * the command type matches that rule's base type and the step ID is one of eight listed steps, so
 * later rules overwrite earlier ones. Close, settings and print-settings commands are barred in
 * the three prepare steps. Project, save, print and open commands are barred there and also in the
 * load-blank, open-blank and open-model steps, and are allowed in check-up and calculate.
 */
using System;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmUtilities;
using fmHyperDent.Commands;
using bridaLia.Commands;
using fmWPFApp.Commands;
using fmHyperDentExpress.Companion;



namespace dorviTor.Commands
{
    /// <summary>
    /// The constructor and Destroy are kept empty; because Destroy is overridden without calling
    /// base, the base class's Destroy body does not run for this instance.
    /// </summary>
    public sealed class ExeCommandUtilChairside : 
        ExeCommandUtil
    {
        //Constructor of the class 'ExeCommandUtilChairside'
        public ExeCommandUtilChairside()
        { 
        } 
        
        //Overridden method 'Destroy'
        public override void Destroy() 
        { 
        } 

        /// <summary> 
        /// Determines whether a command of the given type may be executed within the actual wizard 
        /// step and configuration. 
        /// Returns true if the given command may be executed, false otherwise. 
        /// </summary> 
        ///<param name="cmdType">The command type for which to determine allowance.</param>
        /// <remarks> 
        /// There is a default framework implementation, that iterates over all commands given from the 
        /// current WizardStep and determines if the requested command is contained in the list of commands, 
        /// if its enabled (IsEnabled == true) and if its either visible (IsVisible == true) or hidden 
        /// (IsHidden == true). Overridden implementations of this method may use configuration instances to 
        /// determine allowance. 
        /// </remarks> 
        public override bool CommandCanBeExecuted(System.Type cmdType)
        {
            // A null type matches no rule, so it is allowed outright instead of being passed to
            // the rule methods.
            if (cmdType is null)
            {
                return true;
            }
            
            // The default is allow: a command type that no rule method matches, or a step that the
            // matching rule does not list, keeps this true.
            bool
            allowedInStep = true;

            // The step comes from WizardStep_CurrentInclusive, and the null-conditional makes a
            // missing manager give null as well; the base implementation described in the remarks
            // is not called here, so only the rules below limit commands.
            WizardStep
            wizardStep = WizardStepManager.Instance?.WizardStep_CurrentInclusive;

            // With no current step there is nothing to match step IDs against, so every command
            // type is allowed.
            if (wizardStep is null is false)
            {
                // Each call may overwrite the flag, so the last rule that matches both type and
                // step decides. With the present tables this works out as "false if any matching
                // rule says false". In LoadBlank, OpenBlank and OpenModel the three rules that say
                // true all run before the four that say false, and in the other listed steps all
                // seven rules give the same answer. Example: a type matching both the CloseApp and
                // ProjectSave rules in OpenBlank gets true here, then false at the ProjectSave
                // call.
                CanBeExe_CloseApp(         cmdType, wizardStep, ref allowedInStep);
                CanBeExe_SettingsDialog(   cmdType, wizardStep, ref allowedInStep);
                // Third of the three rules that allow LoadBlank to Calculate; the four calls after
                // it bar LoadBlank, OpenBlank and OpenModel for their types.
                CanBeExe_PrintProjectSettings(cmdType, wizardStep, ref allowedInStep);
                CanBeExe_ProjectBase(      cmdType, wizardStep, ref allowedInStep);
                CanBeExe_ProjectSave(      cmdType, wizardStep, ref allowedInStep);
                CanBeExe_PrintBase(        cmdType, wizardStep, ref allowedInStep);
                // Last in the chain, so for a type matching the ProjectOpenWorkflow or
                // SetStep_OpenModel rule, the value written here is the final answer.
                CanBeExe_ProjectOpen(      cmdType, wizardStep, ref allowedInStep);
            }

            // This is either the untouched default or the value written by the last rule method
            // that matched both type and step.
            return allowedInStep;
        }

        /// <summary>
        /// Rule for CloseApp types: false in the three prepare steps, true in the five steps from
        /// LoadBlank to Calculate, and untouched in any other step. The flag is passed by ref, so
        /// one value carries across all the rule methods.
        /// </summary>
        private void CanBeExe_CloseApp(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //CloseApp
            if (CommonUtil.IsFromBaseType(typeof(CloseApp), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    // CloseApp types are barred in the Prepare step, and no later rule writes true
                    // for this step.
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }
                
                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    // This rule runs first in the chain, so the flag is still true here and this
                    // assignment does not change the outcome.
                    allowedInStep = true;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Rule for SettingsDialog types, with the same step table as the CloseApp rule. It runs
        /// second, so for a type matching both rules it can only rewrite the value the first rule
        /// already wrote.
        /// </summary>
        private void CanBeExe_SettingsDialog(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {

            //SettingsDialog
            if (CommonUtil.IsFromBaseType(typeof(SettingsDialog), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return;
                }
            }
        }        

        /// <summary>
        /// Rule for PrintProjectSettings types, again false in the three prepare steps and true
        /// from LoadBlank to Calculate; steps outside these eight leave the flag as it was.
        /// </summary>
        private void CanBeExe_PrintProjectSettings(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //PrintProjectSettings
            if (CommonUtil.IsFromBaseType(typeof(PrintProjectSettings), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return;
                }              
            }
        }

        /// <summary>
        /// Rule for ProjectBase types. Unlike the first three rules, it also bars LoadBlank,
        /// OpenBlank and OpenModel, and among the listed steps it allows only CheckUp and
        /// Calculate.
        /// </summary>
        private void CanBeExe_ProjectBase(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //ProjectBase
            if (CommonUtil.IsFromBaseType(typeof(ProjectBase), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    // This false overwrites the true that the first three rules write in
                    // LoadBlank, so a type matching one of those rules and this one ends up barred
                    // here; no later rule writes true for LoadBlank.
                    allowedInStep = false;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return;
                }
            } 
        }

        /// <summary>
        /// Rule for ProjectSave types, with the same table as the ProjectBase rule, so for a type
        /// matching both rules it rewrites the same value.
        /// </summary>
        private void CanBeExe_ProjectSave(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //ProjectSave
            if (CommonUtil.IsFromBaseType(typeof(ProjectSave), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return; 
                }
            }
        }

        /// <summary>
        /// Rule for PrintBase types, with the same table as the ProjectBase and ProjectSave rules:
        /// barred in every listed step except CheckUp and Calculate.
        /// </summary>
        private void CanBeExe_PrintBase(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //PrintBase
            if (CommonUtil.IsFromBaseType(typeof(PrintBase), cmdType))
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return; 
                }
            }
        }

        /// <summary>
        /// Last rule, and the only one that matches two base types, ProjectOpenWorkflow and
        /// SetStep_OpenModel. Both are barred in the three prepare steps and in LoadBlank,
        /// OpenBlank and OpenModel.
        /// </summary>
        private void CanBeExe_ProjectOpen(System.Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            //ProjectOpenWorkflow - ProjectOpen
            if (
                CommonUtil.IsFromBaseType(typeof(ProjectOpenWorkflow), cmdType)        ||
                CommonUtil.IsFromBaseType(typeof(SetStep_OpenModel), cmdType)
            ) 
            { 
                //WizardStep_00_Prepare
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PrepareInqueue
                else if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_PreparePartNested
                else if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_01_LoadBlank
                else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_02_OpenBlank
                else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_03_OpenModel
                else if (wizardStep.StepID == WizardStep_OpenModel.ID)
                {
                    allowedInStep = false;
                    return;
                }

                //WizardStep_04_CheckUp
                else if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    // CheckUp and Calculate are the only listed steps where this rule writes true.
                    // Because this call runs last, that value is the final result for a matching
                    // type.
                    allowedInStep = true;
                    return;
                }

                //WizardStep_05_Calculate
                else if (wizardStep.StepID == WizardStep_Calculate.ID)
                {
                    allowedInStep = true;
                    return; 
                }
            }
        }
    }
}
