using System;
using fmCalculationInfo;
using Sylenix.Utils;
using Sylenix.Dental;

namespace bridaLia.Calculation
{
    public class PartBlankCalcInfo : CalcInfo
	{
		public PartCalcInfo Part 
		{ 
            get;
            set; 
		}
    
        public BlankCalcInfo Blank 
		{ 
            get; 
            set; 
		}

        public CalculationConnect Calculation
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new PartBlankCalcInfo; since mnay properties depend on the CalculationConnect, that should
        /// be well defined before creating a PartBlankCalcInfo
        /// </summary>
        /// <param name="pCalc"></param>
        /// <param name="bCalc"></param>
        /// <param name="cConnect"></param>
        public PartBlankCalcInfo(PartCalcInfo pCalc, BlankCalcInfo bCalc, CalculationConnect cConnect)
			:base(pCalc.Name, string.Empty)
        {
			Part = pCalc;
			Blank = bCalc;
            Calculation = cConnect;
        }

        /// <summary>
        /// ImageSrc representing the Type of the assigned Part
        /// </summary>
		public System.Windows.Media.ImageSource TypeImageSrc
		{
			get	
			{
                // Returns null rather than an image when there is no part or no type identifier.
                // The binding then shows nothing.
                if (Part == null || string.IsNullOrEmpty(Part.TypeIdentifier))
                    return null;

                return AppLogic.ObjectImages.GetTypeImage(new UserPartTypeSet().GetTypeByName(this.Part.TypeIdentifier));
			}
		}

        /// <summary>
        /// Name of the slot the blank related to the Part should be inserted into
        /// </summary>
        public string SlotInfoText
        {
            get
            {
                if (this.Blank == null || this.Calculation == null)
                    return string.Empty;

                // Slots are matched on their Index, not their position in the list. The first
                // matching non-null slot wins if several share an index.
                int blankSlotIndex = this.Blank.FixtureSlotIndex;

                FixtureSlotCalcInfo fitSlot = null;

                if (this.Calculation.FixtureSlots != null && this.Calculation.FixtureSlots.Count > 0)
                {
                    foreach (FixtureSlotCalcInfo fslot in this.Calculation.FixtureSlots)
                    {
                        if (fslot != null
                            && fslot.Index == blankSlotIndex)
                        {
                            fitSlot = fslot;
                            break;
                        }
                    }
                }

                if (fitSlot != null)
                {
                    return fitSlot.Name;
                }

                // An empty string covers a missing blank or calculation, an empty slot list, and
                // an index that no slot carries.
                return string.Empty;
            }
        }
	}
}
