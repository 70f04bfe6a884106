using System;
using Sylenix.Utils;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using System.Windows;
using System.Collections.Generic;

namespace bridaLia.Commands
{
   using fmHyperDent.Commands;
   using bridaLia.Controls;
   using bridaLia.Operation;

   /// <summary>
   /// Defines a command to tilt a part in the blank.
   /// </summary>
   public class TiltPartInBlankMode : Command
   {
      /// <summary>
      /// Defines the motion control type.
      /// </summary>
      TiltPartInBlankControl mTiltPartInBlankControl = null;

      /// <summary>
      /// Defines the key down handler.
      /// </summary>
      KeyEventHandler mKeyDownHandler = null;

      /// <summary>
      /// Defines the key up handler.
      /// </summary>
      KeyEventHandler mKeyUpHandler = null;

      /// <summary>
      /// Defines the label for menus.
      /// </summary>
      private static LocString mLabel;

      /// <summary>
      /// Initializes a new instance of the <see cref="TiltPartInBlankMode"/> class.
      /// </summary>
      public TiltPartInBlankMode()
      {
         // Stays open across interruptions and selection changes and keeps object tooltips on.
         this.mCanBeInterrupted = true;
         this.mCancelOnInterrupt = false;
         this.mCanSelectionBeChanged = true;
         this.mShowObjectToolTipInformation = true;
      }

      /// <summary>
      /// Define Tilt part command changed delegate
      /// </summary>
      /// <param name="started">TRUE when command started</param>
      /// <param name="tiltCmd">tilt command recognized</param>
      public delegate void TiltPartCommandChangedHandler(bool started, Command tiltCmd);

      /// <summary>
      /// Tilt part command changed event
      /// </summary>
      public static event TiltPartCommandChangedHandler TiltPartCommandChanged;

      /// <summary>
      /// modification applied delegate
      /// </summary>
      /// <param name="tiltCmd">tilt command recognized</param>
      public delegate void TiltPartModificationHandler(Command tiltCmd);

      /// <summary>
      /// Tilt part modification applied event for recognition to valid commands in context
      /// </summary>
      public event TiltPartModificationHandler TiltPartModificationApplied;

      /// <summary>
      /// Triggers when the tilt part modification is applied.
      /// </summary>
      public void TriggerModificationApplied()
      {
         // Per-instance notice that a tilt change was applied; no listeners is fine.
         TiltPartModificationApplied?.Invoke(this);
      }

      public static bool CanBeExecuted(CommandContext cc)
      {
         if (cc == null)
            return false;

         if (!CanBeShown(cc))
            return false;

         return true;
      }

      public static bool CanBeShown(CommandContext cc)
      {
         if (cc == null)
            return false;

         object flag = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("opButtonTiltingVisible");

         if (flag != null && !(bool)flag)
            return false;

         var blanks = cc.GetBlankModelFromContext(true);
         var blank = blanks?.GetBlank();
         var geom = blank?.Type?.Geom;

         if (geom == null)
            return false;

         // Blanks whose geometry carries valid implant position data do not allow tilting.
         if (geom.ImplantPositionDataValid)
            return false;

         // Tilting needs at least one part with no tool paths, no system or user lock, and
         // placement allowed.
         bool unLockedPartAvailable = false;

         var parts = blanks?.GetParts();
         if (parts != null && parts.Length > 0)
         {
            foreach (var part in parts)
            {
               if (part != null && !part.GetToolPathsExist() && !part.GetSystemLocked() && !part.GetUserLocked() && part.PlacementAllowed)
               {
                  unLockedPartAvailable = true;
                  // A single movable part is enough; the rest of the parts are not checked.
                  break;
               }
            }
         }

         if (!unLockedPartAvailable)
            return false;

         return true;
      }

      public static LocString GetLabel(CommandContext cc)
      {
         if (mLabel == null)
         {
            mLabel = new Sylenix.Utils.LocString("Form_Operation_TiltPart", "Tilt part in blank");
         }

         return mLabel;
      }

      public static string GetIconName(CommandContext cc)
      {
         return "ShowOperationTiltPartPanel";
      }

      /// <summary>
      /// This method overrides base class method to return a list of valid commands that can also work in
      /// conjunction with this set mode.
      /// </summary>
      /// <param name="cc">Defines the command context.</param>
      /// <returns>Returns the valid list of commands</returns>
      public override List<Type> GetValidCommandsInContext(CommandContext cc)
      {
         // These part positioning commands stay available while the tilt panel is open.
         List<Type> types = base.GetValidCommandsInContext(cc);

         types.Add(typeof(MinimizeHeight));
         types.Add(typeof(MinimizeInclination));
         types.Add(typeof(ResetTilting));
         types.Add(typeof(CenterPart));
         types.Add(typeof(MovePartToBlankTop));
         types.Add(typeof(MovePartToBlankBottom));
         types.Add(typeof(AxisRotationOptimization));
         types.Add(typeof(Rotate180));
         types.Add(typeof(MovePart));

         return types;
      }

      /// <summary>
      /// This method is called before the command is executed. It initializes the
      /// command.
      /// </summary>
      /// <param name="cc">Defines the command context</param>
      /// <returns>Returns true when the command was initialized, otherwise false.</returns>
      public override bool PreExecute(CommandContext cc)
      {
         if (cc == null)
            return false;

         mCc = cc;

         if (!CanBeExecuted(cc))
            return false;

         mTiltPartInBlankControl = new TiltPartInBlankControl();

         // The context must be set before the control is inserted into the panel.
         mTiltPartInBlankControl.ViewModel.SetCommandContext(cc);

         SetModeOperationManager.Instance.InsertSetModeControl(mTiltPartInBlankControl, GetLabel(cc), GetIconName(cc));

         if (mTiltPartInBlankControl.ViewModel != null)
         {
            mTiltPartInBlankControl.ViewModel.OKClose += OnOKClose;
         }

         mKeyDownHandler = new KeyEventHandler(KeyDown);
         cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

         return true;
      }

      public override void PostExecute(CommandContext cc)
      {
         // Announced before teardown so that listeners still see the live control.
         TiltPartCommandChanged?.Invoke(false, this);

         if (mTiltPartInBlankControl != null)
         {
            // Removes the control from the Motion Control area
            if (mTiltPartInBlankControl.ViewModel != null)
            {
               mTiltPartInBlankControl.ViewModel.OKClose -= OnOKClose;
            }

            mTiltPartInBlankControl.OnClosing();
            mTiltPartInBlankControl.OnRelease();
            SetModeOperationManager.Instance.RemoveSetModeControl(mTiltPartInBlankControl);
         }

         // Pops the key down and key up handlers
         if (mKeyDownHandler != null)
         {
            cc.NavigationStack.PopKeyDownHandler();
         }

         mKeyDownHandler = null;

         if (mKeyUpHandler != null)
         {
            cc.NavigationStack.PopKeyUpHandler();
         }

         mKeyUpHandler = null;
      }

      /// <summary>
      /// This method is called when the command should be executed.
      /// </summary>
      /// <param name="cc">Defines the command context.</param>
      /// <returns>Returns true in all cases.</returns>
      public override bool Execute(CommandContext cc)
      {
         // Announced from Execute, not PreExecute, so listeners hear of a start only after setup
         // has succeeded.
         TiltPartCommandChanged?.Invoke(true, this);
         return true;
      }

      /// <summary>
      /// Called when the OK is clicked on the Dialog or Enter is pressed to escape the current edit box or when value clicked by mouse left button.
      /// </summary>
      /// <param name="sender"></param>
      private void OnOKClose(object sender)
      {
         FireCommandEnded();
      }

      /// <summary>
      /// This method is called when a key was pressed provided by the UI layer.
      /// </summary>
      public void KeyDown(object sender, KeyEventArgs e)
      {
         // Escape is handled locally; other keys go to the controller.
         if (!KeyStroke(e.Key, e.Modifiers))
         {
            if (mCc.Controller != null)
            {
               mCc.Controller.KeyDown(sender, e);
            }
         }
      }

      /// <summary>
      /// This method is called when a key stroke occurs.
      /// </summary>
      /// <param name="key">Describes the key.</param>
      /// <param name="modifiers">Describes the modifier keys.</param>
      /// <returns>Returns true when the key was handled. Otherwise it returns false.</returns>
      public override bool KeyStroke(Keys key, ModifierKeys modifiers)
      {
         if (key == Keys.Escape)
         {
            FireCommandEnded();
            return true;
         }

         return false;
      }
   }
}
