using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.PropertyGridPanelFiltering;

namespace fmHyperDent.AppLogic {
    /// <summary>Loads the catalogues (materials, colours, blank types, part types) offered by the filters and filters them.</summary>
    public class FilterOperations {
        private Material[] mMaterials;
        private Color[] mColors;
        private BlankColorScheme[] mColorSchemes;
        private BlankType[] mBlankTypes;
        private IPartType[] mPartTypes;

        public void InitializeMaterials() { mMaterials = new MaterialSet().GetAll() ?? new Material[0]; }
        public void InitializeColors() { mColors = new ColorSet().GetAll() ?? new Color[0]; }
        public void InitializeBlankTypes() { mBlankTypes = new BlankTypeSet().GetAll() ?? new BlankType[0]; }
        public void InitializePartTypes() { mPartTypes = PartTypeSet.AllPartTypes() ?? new IPartType[0]; }

        /// <summary>The colour schemes used by the blank types.</summary>
        public void InitializeColorSchemes() {
            if (mBlankTypes == null) InitializeBlankTypes();
            mColorSchemes = mBlankTypes.Where(b => b?.ColorScheme != null).Select(b => b.ColorScheme).Distinct().ToArray();
        }

        public Material[] GetMaterials() { return mMaterials; }
        public Color[] GetColors() { return mColors; }
        public BlankType[] GetBlankTypes() { return mBlankTypes; }
        public IPartType[] GetPartTypes() { return mPartTypes; }

        /// <summary>The colour with the given id.</summary>
        public Color GetColor(string id) {
            return id == null ? null : mColors?.FirstOrDefault(c => c != null && c.ID == id);
        }

        /// <summary>The colour with the given display name.</summary>
        public Color GetColorByName(string name) {
            return name == null ? null : mColors?.FirstOrDefault(c => c != null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The colour scheme with the given id.</summary>
        public BlankColorScheme GetColorScheme(string id) {
            return id == null ? null : mColorSchemes?.FirstOrDefault(s => s != null && s.ID == id);
        }

        /// <summary>The colour scheme with the given display name.</summary>
        public BlankColorScheme GetColorSchemeByName(string name) {
            return name == null ? null : mColorSchemes?.FirstOrDefault(s => s != null && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>One entry per distinct usable blank height (of the material's blank types) that holds the model's tallest part, ascending.</summary>
        public List<object> BuildMinHeightFilterList(Material material, DomainModel model) {
            if (mBlankTypes == null) InitializeBlankTypes();
            double required = 0;
            NestedPart[] parts = model?.GetParts();
            if (parts != null) foreach (NestedPart np in parts) if (np != null) required = Math.Max(required, np.RequiredHeight);
            var heights = mBlankTypes.Where(b => b != null && (material == null || b.Mat == null || b.Mat.Equals(material)))
                .Select(b => Math.Round(b.UsableHeight, 1)).Where(h => h > 0 && h >= required).Distinct().OrderBy(h => h);
            var list = new List<object>();
            foreach (double h in heights) {
                string text = h.ToString(CultureInfo.InvariantCulture);
                list.Add(new enumItem(text + " mm", text, false));
            }
            return list;
        }

        /// <summary>Reads the height of a min-height filter entry; false if it holds none.</summary>
        public bool GetMinHeight(string name, ref double minHeight) {
            if (string.IsNullOrEmpty(name)) return false;
            string number = new string(name.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double h)) return false;
            minHeight = h;
            return true;
        }

        /// <summary>The milling strategy profiles that can be assigned to the part type (all profiles when no type is given).</summary>
        public static List<MillStrategyProfile> GetValidMillStrategies(IPartType partType, Material material, Machinetool machine) {
            MillStrategyProfile[] all = new MillStrategyProfileSet().GetAll() ?? new MillStrategyProfile[0];
            return all.Where(p => p != null && (partType == null || p.IsAssignableTo(MillTemplateType.PartTypeDependent(partType)))).ToList();
        }
    }
}
