using Sylenix.Dental;
using Sylenix.Graphics;
using fmInterfaceBase.Interaction.Tooltip;

namespace fmHyperDent.AppLogic {
    /// <summary>Tooltip texts and icons for the dental objects under the mouse.</summary>
    public class DentalTooltipContext : ITooltipContext {
        public DentalTooltipContext(Scene scene) {
            Scene = scene;
        }

        /// <summary>The scene whose objects get tooltips.</summary>
        public Scene Scene { get; }

        /// <summary>Tooltip text of an object: a part's name, otherwise the object's text.</summary>
        public virtual string GetTooltipText(object obj) {
            if (obj is NestedPart np) return np.Part?.Name ?? np.ToString();
            return obj?.ToString();
        }

        /// <summary>Tooltip icon of an object.</summary>
        public virtual object GetTooltipIcon(object obj) {
            return obj is NestedPart np ? Icon_NestedPart(np) : null;
        }

        /// <summary>Icon of a nested part; none by default.</summary>
        protected virtual object Icon_NestedPart(NestedPart nPart) {
            return null;
        }
    }
}
