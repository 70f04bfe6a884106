using System;
using Sylenix.Utils;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using System.Collections.Generic;

namespace bridaLia.Commands
{
   using Sylenix.AppBase;
   using fmHyperDent.Commands;
   using bridaLia.Controls;
   using bridaLia.Operation;

   /// <summary>
   /// Defines a command to set sintering pins.
   /// </summary>
   public class SetSinterpinMode : Command
   {
      /// <summary>
      /// Defines the motion control type.
      /// </summary>
      SinterpinSetControl mSinterpinSetControl = null;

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
      /// Initializes a new instance of the <see cref="SetSinterpinMode"/> class.
      /// </summary>
      public SetSinterpinMode()
      {
         // The mode survives interruptions by other commands and lets the selection change while
         // it is open.
         this.mCanBeInterrupted = true;
         this.mCancelOnInterrupt = false;
         this.mCanSelectionBeChanged = true;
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

         // Like the other panel settings, only an explicit false hides it.
         object flag = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("sinteringPinOperationsVisible");

         if (flag != null && !(bool)flag)
            return false;

         BlankModel blanks = cc.GetBlankModelFromContext(true);
         Blank blank = blanks?.GetBlank();
         Material mat = blank?.Mat;

         // Sintering pins apply only to materials that need scaling; an unknown material hides the
         // command.
         if (!(mat?.ScalingRequired ?? false))
            return false;

         var parts = blanks?.GetParts();
         // Needs at least one part in the blank.
         if (!(parts != null && parts.Length > 0))
            return false;

         return true;
      }

      public static LocString GetLabel(CommandContext cc)
      {
         if (mLabel == null)
         {
            mLabel = new Sylenix.Utils.LocString("Form_Operation_SetSinterPins", "Set sintering pins");
         }

         return mLabel;
      }

      public static string GetIconName(CommandContext cc)
      {
         return "ShowOperationSinteringPinPanel";
      }

      /// <summary>
      /// This method overrides base class method to return a list of valid commands that can also work in
      /// conjunction with this set mode.
      /// </summary>
      /// <param name="cc">Defines the command context.</param>
      /// <returns>Returns the valid list of commands</returns>
      public override List<Type> GetValidCommandsInContext(CommandContext cc)
      {
         List<Type> types = base.GetValidCommandsInContext(cc);

         // These commands may run while the mode stays open, among them placing pins and their
         // context-menu actions.
         types.Add(typeof(SetSinterPin));

         //Context Menu
         types.Add(typeof(SelectedSinterPins));
         types.Add(typeof(MoveSinterPin));
         types.Add(typeof(DeleteSinterPin));

         types.Add(typeof(BuildingElementSettingsDialog));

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

         // A new control for each run; PostExecute releases it, so instances are never reused.
         mSinterpinSetControl = new SinterpinSetControl();

         SetModeOperationManager.Instance.InsertSetModeControl(mSinterpinSetControl, GetLabel(cc), GetIconName(cc));

         if (mSinterpinSetControl.ViewModel != null)
         {
            mSinterpinSetControl.ViewModel.OKClose += OnOKClose;
         }

         mKeyDownHandler = new KeyEventHandler(KeyDown);
         // Has to be balanced by the pop in PostExecute, or later modes receive these key strokes.
         cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

         return true;
      }

      public override void PostExecute(CommandContext cc)
      {
         if (mSinterpinSetControl != null)
         {
            // Removes the control from the Motion Control area
            if (mSinterpinSetControl.ViewModel != null)
            {
               mSinterpinSetControl.ViewModel.OKClose -= OnOKClose;
            }

            mSinterpinSetControl.OnClosing();
            mSinterpinSetControl.OnRelease();
            SetModeOperationManager.Instance.RemoveSetModeControl(mSinterpinSetControl);
         }

         // Pops the key down and key up handlers
         if (mKeyDownHandler != null)
         {
            // Pops the top entry, which must be the handler pushed in PreExecute.
            cc.NavigationStack.PopKeyDownHandler();
         }

         mKeyDownHandler = null;

         // mKeyUpHandler is never set, so this branch does not run.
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
         return true;
      }

      /// <summary>
      /// Called when the OK is clicked on the Dialog or Enter is pressed to escape the current edit box.
      /// </summary>
      /// <param name="sender"></param>
      private void OnOKClose(object sender)
      {
         // OK or Enter ends the mode the same way Escape does.
         FireCommandEnded();
      }

      /// <summary>
      /// This method is called when a key was pressed provided by the UI layer.
      /// </summary>
      public void KeyDown(object sender, KeyEventArgs e)
      {
         // KeyStroke gets the key first; only keys it leaves unhandled reach the controller.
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
