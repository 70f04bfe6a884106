/*
 * Supplies the WPF tooltip icon for a nested part in a scene: the image of the part's type at size
 * 32, or no icon when the part or its type is missing.
 */
using Sylenix.Dental;
using Sylenix.Graphics;
using System;
using System.Linq;
using System.Windows.Controls;

namespace bridaLia.AppLogic
{
    public class DentalWPFTooltipContext : fmHyperDent.AppLogic.DentalTooltipContext
    {
        public DentalWPFTooltipContext(Scene scene) : base(scene) { }

        protected override object Icon_NestedPart(NestedPart nPart)
        {
            // Get Icon from PartType
            IPartType type = nPart?.Part?.Type;
            if (type == null)
                return null;

            // Return Icon
            return ObjectImages.GetTypeImage(type, 32, false);
        }
    }
}
