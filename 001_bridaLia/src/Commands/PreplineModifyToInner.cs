using System;
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase;
using fmInterfaceBase.Components;


namespace bridaLia.Commands
{
	/// <summary>
	/// Moves the selected preparation line inward by a fixed distance, in mm, using the part's own
	/// routine.
	/// </summary>
	public class PreplineModifyToInner : fmInterfaceBase.Commands.Command
	{
		private PrepLine mPrep = null;
		private static LocString mLabel = null;

		/// <summary>
		/// Trim the preparation line offset distance from the base mesh borders. (mm)
		/// </summary>
		private readonly double mMaxDist = 0.2;


		/// <summary>
		/// Initializes a new instance of PreplineModifyToInner with the default offset distance.
		/// </summary>
		public PreplineModifyToInner()
		{
			mCanInterrupt = true;
		}

		/// <summary>
		/// Initializes a new instance of PreplineModifyToInner.
		/// </summary>
		/// <param name="maxDist">The offset distance to apply.</param>
		public PreplineModifyToInner(double maxDist)
		{
			this.mMaxDist = maxDist;
			mCanInterrupt = true;
		}

		public static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_MacroInterpreter_PreplineModifyToInner", "Modify preparation line with offset");
			}

			return mLabel;
		}

		/// <summary>
		/// Exactly one free PrepLine must be selected. PreExecute relies on this when it reads
		/// element 0.
		/// </summary>
		public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc)
		{
			if (cc.IsExactlyOneFreeObjectSelected<PrepLine>() == false) return false;
			return true;
		}

		/// <summary>
		/// Prepare the command execution. 
		/// </summary>
		/// <param name="cc">The command context to execute on.</param>
		/// <returns></returns>
		public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			if (CanBeExecuted(cc) == false) return false;

			mPrep = cc.Selection.GetObjects()[0] as PrepLine;
			return true;
		}

		/// <summary>
		/// Finalize the command execution. 
		/// </summary>
		/// <param name="cc">The command context to execute on.</param>
		public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			mPrep = null;
		}

		/// <summary>
		/// Execute the command. 
		/// </summary>
		/// <param name="cc">The command context to execute on.</param>
		/// <returns>True for Success</returns>
		public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
		{
			// Any exception is shown to the user as an error box and the command reports failure.
			// FireCommandEnded is called on both paths.
			try{
				if (mPrep != null)
				{
					Part part = mPrep.Part;
					if (part != null)
						{
						using (fmInterfaceBase.Components.WaitCursor.Show())
						{
							part.ModifyToInnerPrepLine(mPrep,this.mMaxDist);
							cc.ModelView.Controller.SceneInvalid();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				LocString title = new LocString("Msg_Title_Error", "Error");
				fmInterfaceBase.Globals.ShowMessageBox(ex.Message, title.GetString(), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
				FireCommandEnded();
				return false;
			}

			FireCommandEnded();
			return true;
		}

	}
}
