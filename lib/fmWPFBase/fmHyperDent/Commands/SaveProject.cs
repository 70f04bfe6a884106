using System;
using System.Windows.Forms;
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Saves the project to its file; asks for a file name if it has none yet.</summary>
    public class SaveProject : Command {
        private static LocString mLabel;
        /// <summary>File filter of project files.</summary>
        public const string ProjectFileFilter = "Project (*.hdproj)|*.hdproj|All files (*.*)|*.*";

        public SaveProject() {
            mCanBeInterrupted = false;
            mCancelOnInterrupt = true;
        }

        /// <summary>The file the project was written to (null if not saved).</summary>
        public string SavedFile { get; protected set; }

        public static new LocString GetLabel(CommandContext cc) {
            return mLabel ?? (mLabel = new LocString("Menu_File_SaveProject", "Save project"));
        }

        public static new bool CanBeExecuted(CommandContext cc) {
            return cc != null && cc.Model != null && !cc.IsSystemLockPresent();
        }

        public override bool Execute(CommandContext cc) {
            string file = AskFileName() ? null : cc.Model.ProjectFile;
            if (string.IsNullOrEmpty(file)) file = ChooseFile(cc.Model.ProjectFile, ProjectFileFilter);
            if (!string.IsNullOrEmpty(file)) {
                Save(cc.Model, file);
                SavedFile = file;
            }
            FireCommandEnded();
            return !string.IsNullOrEmpty(file);
        }

        /// <summary>Writes the project to file, which becomes its file.</summary>
        protected virtual void Save(DomainModel model, string file) {
            model.SaveProject(file);
        }

        /// <summary>True to always ask for the file name.</summary>
        protected virtual bool AskFileName() {
            return false;
        }

        /// <summary>Lets the user choose a file to save to (in the saved blanks' folder when there is no file yet); null if cancelled.</summary>
        internal static string ChooseFile(string current, string filter) {
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = filter, OverwritePrompt = true }) {
                if (!string.IsNullOrEmpty(current)) {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(current);
                    dlg.FileName = System.IO.Path.GetFileName(current);
                } else {
                    dlg.InitialDirectory = System.IO.Directory.CreateDirectory(ModelDatabaseManager.Folder).FullName;
                }
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
            }
        }
    }

    /// <summary>Saves the project under a new file name chosen by the user.</summary>
    public class SaveProjectCopy : SaveProject {
        private static LocString mLabel;

        public static new LocString GetLabel(CommandContext cc) {
            return mLabel ?? (mLabel = new LocString("Menu_File_SaveProjectCopy", "Save project copy..."));
        }

        protected override bool AskFileName() {
            return true;
        }

        /// <summary>Writes a copy: the project keeps its own file and its modified state.</summary>
        protected override void Save(DomainModel model, string file) {
            string projectFile = model.ProjectFile;
            bool modified = model.IsModified;
            model.SaveProject(file);
            model.ProjectFile = projectFile;
            model.IsModified = modified;
        }
    }
}
