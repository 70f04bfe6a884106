using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using bridaLia.DataBinding;
using InfoBox;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.AppLogic
{
    public partial class LoadObjectHandler
    {
        /// <summary>
        /// True, after telling the user, when a part is already nested in a blank elsewhere and
        /// so may not be loaded again.
        /// </summary>
        public bool CheckAnyPartsAreBlocked(List<PartItem> partItems, PartStatusManager partStatusManager)
        {
            if (partItems == null || partStatusManager == null || !partStatusManager.PartTrackingEnabled)
                return false;
            List<string> blocked = partItems.Where(p => p != null && partStatusManager.GetPartFileStatus(p.PartFile) == PartFileStatus.NestedElsewhere)
                .Select(p => p.PartName).ToList();
            if (blocked.Count == 0)
                return false;
            CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Msg_PartsNestedElsewhere", "These parts are already nested elsewhere:")
                + System.Environment.NewLine + string.Join(System.Environment.NewLine, blocked),
                Globals.GetInstance()?.TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Warning);
            return true;
        }

        /// <summary>Loads the parts into the given blank model (the one the user focused) or, without one, as usual.</summary>
        public void LoadIntoBlank(BlankModel blankModel, int partCount, bool allPartsValid, bool forcePrepare)
        {
            if (blankModel != null)
                SetModel_BlankModelUserFocused(blankModel);
            LoadIntoBlank(partCount, allPartsValid, forcePrepare);
        }

        /// <summary>Suggests a blank for the parts, starting from the given blank model if there is one.</summary>
        public void SuggestBlank(BlankModel blankModel, int partCount, bool allPartsValid, bool forcePrepare)
        {
            if (blankModel != null)
                SetModel_BlankModelUserFocused(blankModel);
            SuggestBlank(partCount, allPartsValid, forcePrepare);
        }

        /// <summary>Forgets the blank model the user focused for loading.</summary>
        public void ReleaseModel_UserFocused()
        {
            Clear_BlankModelUserFocused();
        }

        /// <summary>Parts loaded into a prefabricated abutment blank take the blank's material.</summary>
        public void HandlePrefabAssociation(BlankModel blankModel, List<NestedPart> parts)
        {
            Blank blank = blankModel?.GetBlank();
            if (blank?.Type?.Geom == null || !blank.Type.Geom.IsPrefabAbutmentBlank || parts == null)
                return;
            foreach (NestedPart part in parts.Where(p => p?.Part != null))
                part.Part.IntendedMaterial = blank.Type.Mat;
        }

        /// <summary>Parts a macro put into the tray go on to the loading of a blank.</summary>
        public void HandlePartsInTray()
        {
            NestedPart[] parts = ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts();
            if (parts != null && parts.Length > 0)
                SetStep_LoadBlank();
        }
    }
}
