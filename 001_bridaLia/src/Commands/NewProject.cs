using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using InfoBox;
using System;

namespace bridaLia.Commands
{
    /// <summary>
    /// Command to setup new project.
    /// </summary>
    public class NewProject : ProjectBase
    {
        /// <summary>
        /// Cached after the first call to GetLabel, so every instance of this command shares one
        /// label object.
        /// </summary>
        private static LocString mLabel = null;
        /// <summary>
        /// Flag indicating if the command has run passed through all the steps.
        /// </summary>
        private bool mPassedThrough = false;

        /// <summary>
        /// Default constructor of the command to initialize the execution settings.
        /// </summary>
        public NewProject() : base() { }

        /// <summary>
        /// Return the label.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>Label as LocString.</returns>
        public static LocString GetLabel(CommandContext cc)
        {
            // Lazy creation; this check is not guarded by a lock, so it assumes calls arrive on
            // the UI thread.
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_File_New", "New project");
            }
            return mLabel;
        }

        /// <summary>
        /// Type of project that shall be used when building a new project.
        /// </summary>
        protected virtual ProjectType ProjectType => ProjectType.Dental;

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True if executed successfully.</returns>
        public override bool Execute(CommandContext cc)
        {
            // Any exception from the steps below is shown to the user and the command still
            // reports success, because the catch falls through to the final return.
            try
            {
                // Check if the user wants to save the current model.
                if (!Step_CheckModification(cc))
                {
                    // The user cancelled or the save failed; the command must still signal its end
                    // so the command handling is released.
                    FireCommandEnded();
                    return false;
                }

                // Derived commands can abort here before the current model is replaced.
                if (!Step_PreModel())
                {
                    FireCommandEnded();
                    return false;
                }

                // Build new model.
                Step_NewModel();

                // Runs only after the new model is built, so overrides may rely on the fresh
                // project.
                Step_PostModel();

                // Set only when every step completed without an exception, so derived code can
                // tell a full run from an aborted one.
                mPassedThrough = true;
            }
            catch (Exception e)
            {
                LocString locTitleError = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, new object[] { locTitleError.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error });
            }
            // Reached both after success and after an exception, so every path out of Execute
            // fires the end event exactly once.
            FireCommandEnded();
            return true;
        }

        /// <summary>
        /// Check if the current model shall be saved.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True if successful.</returns>
        protected virtual bool Step_CheckModification(CommandContext cc)
        {
            // With no context or no model there is nothing to lose, so the check passes.
            if (cc != null && cc.Model != null)
            {
                if (cc.Model.IsModified)
                {
                    // The blanks come from the global command context rather than from cc; when
                    // none exist, saving is not offered and the user can only continue or stop.
                    if (Globals.GetInstance().GetCommandContext().GetAllBlanks().Count > 0)
                    {
                        // Ask if the user wants to save changes.
                        InformationBoxResult savechanges = CustomMessageBox.ShowMessageBox(
                            MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
                            new object[] { AppGlobals.Instance().AppName(), InformationBoxButtons.YesNoCancel, InformationBoxIcon.Question });
                        // Yes saves first; the new project proceeds only if the save reports
                        // success or no main window of this type is found.
                        if (savechanges == InformationBoxResult.Yes)
                        {
                            // Save the current model.
                            var window = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
                            if (window != null && !window.DoSaveModel())
                            {
                                // A failed or cancelled save keeps the current project open.
                                FireCommandEnded();
                                return false;
                            }
                        }
                        else if (savechanges != InformationBoxResult.No)
                        {
                            // Cancel, or closing the box, counts as neither Yes nor No and aborts
                            // the command.
                            FireCommandEnded();
                            return false;
                        }
                    }

                    else
                    {
                        // Without blanks the question is only whether to discard changes; anything
                        // but Yes aborts.
                        if (fmInterfaceBase.Globals.ShowMessageBox
                            (MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
                            new object[] { AppGlobals.Instance().AppName(), InformationBoxButtons.YesNo, InformationBoxIcon.Question }) != InformationBoxResult.Yes)
                        {
                            FireCommandEnded();
                            return false;
                        }
                    }
                }
            }
            // Reached when the model is unmodified, the user chose No, or the save succeeded.
            return true;
        }

        /// <summary>
        /// Performs operations before the new project is loaded.
        /// </summary>
        /// <returns>True, if executed successfully. False, otherwise.</returns>
        protected virtual bool Step_PreModel()
        {
            // No default implementation.
            return true;
        }

        /// <summary>
        /// Build new model.
        /// </summary>
        protected virtual void Step_NewModel()
        {
            // The cast yields null for any other main window type, in which case no project is
            // created and no error is raised.
            bridaLiaWindow window = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
            if (window != null)
            {
                window.NewProject(ProjectType);
            }
        }

        /// <summary>
        /// Performs operations after the new project is built.
        /// </summary>
        protected virtual void Step_PostModel()
        {
            // No default implementation
        }

        /// <summary>
        /// Returns property to check if the command has run through all the steps.
        /// </summary>
        protected bool PassedThrough
        {
            get { return mPassedThrough; }
        }
    }
}
