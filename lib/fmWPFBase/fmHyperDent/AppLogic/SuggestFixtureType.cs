/*
 * Narrows the available fixture types to those whose blank geometry or geometry-group filters
 * accept the selected blank type, and suggests the first match. The setters store the selection,
 * and the getters read it on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;

namespace fmHyperDent.AppLogic {
    /// <summary>Picks the fixture types that can hold the selected blank type.</summary>
    public class SuggestFixtureType {
        private FixtureType[] mAvailable = new FixtureType[0];
        private BlankType mBlankType;
        private Machinetool mMachinetool;

        /// <summary>
        /// Null becomes an empty array, so the filtering never runs on null.
        /// </summary>
        public void SetAvailableFixtureTypes(FixtureType[] types) { mAvailable = types ?? new FixtureType[0]; }
        public void SetSelectedBlankType(BlankType blankType) { mBlankType = blankType; }
        public void SetSelectedMachinetool(Machinetool machine) { mMachinetool = machine; }

        /// <summary>Available fixture types whose blank geometry filters accept the selected blank type.</summary>
        public FixtureType[] GetPossibleFixtureTypes() {
            // Null entries are skipped and the available order is kept, which decides the
            // suggestion.
            return mAvailable.Where(t => t != null && Accepts(t)).ToArray();
        }

        /// <summary>The first possible fixture type, or null.</summary>
        public FixtureType GetSuggestedFixtureType() {
            return GetPossibleFixtureTypes().FirstOrDefault();
        }

        private bool Accepts(FixtureType type) {
            BlankGeometry geom = mBlankType?.Geom;
            // Without a blank type or geometry, every fixture type fits.
            if (geom == null) return true;
            BlankGeometry[] geoms = type.GetAllBlankGeometryFilters();
            // A null filter array, or one holding a single null, means no restriction.
            if (geoms == null || (geoms.Length == 1 && geoms[0] == null)) return true;
            if (geoms.Contains(geom)) return true;
            BlankGeometryGroup[] groups = type.GetAllBlankGeometryGroupFilters();
            // Falls back to the geometry's group; a geometry without a group fails here.
            return groups != null && geom.BelongsToGroup != null && groups.Contains(geom.BelongsToGroup);
        }
    }
}
