/*
 * Reuses SetPartLock unchanged and only picks the toolbar icon: the unlock icon when the selected
 * parts are already locked, otherwise the lock icon.
 */
using fmHyperDent.Commands;
using bridaLia.AppLogic;
using bridaLia;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;
using Sylenix.Utils;

namespace bridaLia.Commands
{
	public class ChangePartLock : SetPartLock
	{
		/// <summary>
		/// The new keyword hides the base static method, so the icon depends on which type the
		/// caller names.
		/// </summary>
		public new static string GetIconName(CommandContext cc)
		{
			if (SetPartLock.AreSelectedPartsLocked(cc))
			{
				return "SetPartUnlock_32";
			}
			return "SetPartLock_32";
		}
	}
}
