/*
 * Instant command that passes a fullscreen switch request on to the subscribers of the static
 * SwitchFullscreenEvent, and it can always be executed.
 */
using System;

using fmInterfaceBase.Commands;

using Sylenix.Utils;

using InfoBox;

namespace bridaLia.Commands
{
	[Serializable]
	[Command("SwitchFullscreen", false, "Command_SwitchFullscreen_Label", "Command_SwitchFullscreen_Desc", typeof(SwitchFullscreen), null, "SwitchFullscreen", "SwitchFullscreen")]
	public class SwitchFullscreen : InstantCommand
	{
		private static LocString mLabel;

		public delegate void SwitchFullscreenHandler();
		/// <summary>
		/// The event is static, so subscribers stay attached across every command instance until
		/// they unsubscribe.
		/// </summary>
		public static event SwitchFullscreenHandler SwitchFullscreenEvent;

		public SwitchFullscreen()
		{
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Command_SwitchFullscreen_Label",
						"Switch fullscreen");
			}
			return mLabel;
		}

		public static bool CanAlwaysBeExecuted()
		{
			return true;
		}

		public override bool Execute(CommandContext cc)
		{
			// With no subscribers the command does nothing, but it still ends and returns true.
			if (SwitchFullscreenEvent != null)
			{
				SwitchFullscreenEvent();
			}

			FireCommandEnded();
			return true;
		}
	}
}
