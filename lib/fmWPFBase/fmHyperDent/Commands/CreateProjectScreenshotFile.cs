/*
 * Renders a top view of blanks and their parts with BlankImageCreator and saves it as a PNG. Both
 * commands run in one step, dispose the creator and bitmap after saving and then signal their end.
 * The first gathers the parts of the given blank models and writes a uniquely named temp file,
 * exposing its path. The second looks up the blanks of the given parts and writes a fixed name
 * into an existing folder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmHyperDent.AppLogic;
using fmPrintDocument;

namespace fmHyperDent.Commands {
    /// <summary>Writes a top view of the blanks to be calculated to a PNG file in the temp folder (FileName).</summary>
    public class CreateProjectScreenshotFile : Command {
        private readonly List<BlankModel> mBlankModels;

        public CreateProjectScreenshotFile(List<BlankModel> blankModels, Properties appSettings) {
            mBlankModels = blankModels ?? new List<BlankModel>();
            mDirectExec = true;
        }

        /// <summary>The written file (null until Execute succeeded).</summary>
        public string FileName { get; private set; }

        public override bool Execute(CommandContext cc) {
            List<NestedPart> parts = new List<NestedPart>();
            foreach (BlankModel bm in mBlankModels) if (bm?.GetParts() != null) parts.AddRange(bm.GetParts());
            using (BlankImageCreator creator = new BlankImageCreator(new DentalPrintData(), CalcInfoConverter.GetBlankImageDataFromModel(cc?.Model, mBlankModels, true), mBlankModels, parts))
            using (Bitmap bmp = creator.CreateBlankImage()) {
                // The GUID in N format (32 hex digits without hyphens) gives each run a new name,
                // so repeated screenshots don't overwrite one another.
                string file = Path.Combine(Path.GetTempPath(), "projectScreenshot_" + System.Guid.NewGuid().ToString("N") + ".png");
                bmp.Save(file, ImageFormat.Png);
                // FileName is set only after Save returned, so it stays null if saving throws.
                FileName = file;
            }
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Writes the project sketch (top view, calculated parts marked) as projectsketch.png into a calculation's folder.</summary>
    public class CreateProjectSketchFile : Command {
        private readonly string mFolder;
        private readonly List<NestedPart> mParts;

        public CreateProjectSketchFile(string folder, List<NestedPart> parts) {
            mFolder = folder;
            mParts = parts ?? new List<NestedPart>();
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            bool ok = false;
            // Without a named, existing folder or a model nothing is drawn, but the command still
            // ends and returns false.
            if (!string.IsNullOrEmpty(mFolder) && Directory.Exists(mFolder) && cc?.Model != null) {
                List<BlankModel> blanks = cc.GetBlankModelsFromParts(mParts) ?? new List<BlankModel>();
                using (BlankImageCreator creator = new BlankImageCreator(new DentalPrintData(), CalcInfoConverter.GetBlankImageDataFromModel(cc.Model, blanks, true), blanks, mParts))
                using (Bitmap bmp = creator.CreateBlankImage()) {
                    // The fixed file name replaces any earlier sketch in the same folder.
                    bmp.Save(Path.Combine(mFolder, "projectsketch.png"), ImageFormat.Png);
                    ok = true;
                }
            }
            FireCommandEnded();
            return ok;
        }
    }
}
