using System.Collections.Generic;
using Sylenix.Dental;
using fmPrintDocument;

namespace fmHyperDent.AppLogic {
    /// <summary>Builds print and image data from the current project.</summary>
    public static class CalcInfoConverter {
        /// <summary>Print data of the current project: machine and all part names.</summary>
        public static DentalPrintData GetDentalPrintData() {
            DentalPrintData data = new DentalPrintData();
            DomainModel model = fmInterfaceBase.Globals.GetCommandContext()?.Model;
            if (model == null) return data;
            data.ProjectName = System.IO.Path.GetFileNameWithoutExtension(model.ProjectFile ?? string.Empty);
            data.Machine = model.GetMachinetool()?.Name;
            NestedPart[] parts = model.GetParts();
            if (parts != null) foreach (NestedPart np in parts) if (np?.Part != null) data.PartNames.Add(np.Part.Name);
            return data;
        }

        /// <summary>Image data covering the given blanks (and their parts if withParts).</summary>
        public static BlankImageData GetBlankImageDataFromModel(DomainModel model, List<BlankModel> blankModels, bool withParts) {
            BlankImageData data = new BlankImageData();
            if (blankModels == null) return data;
            foreach (BlankModel bm in blankModels) {
                if (bm == null) continue;
                data.BlankNames.Add(bm.GetBlank()?.DisplayName ?? string.Empty);
                if (!withParts) continue;
                NestedPart[] parts = bm.GetParts();
                if (parts != null) foreach (NestedPart np in parts) data.Include(np?.BoundingBox);
            }
            return data;
        }
    }
}
