using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace bridaLia.Commands
{
   /// <summary>
   /// Invokes the command for rotating a blank.
   /// </summary>
   public class SetRotateBlankMode : Command
   {
      /// <summary>
      /// Created in PreExecute and released in PostExecute; null whenever the mode is not active.
      /// </summary>
      RotateBlankControl mRotateBlankControl = null;

      /// <summary>
      /// Non-null only between PreExecute and PostExecute, so PostExecute pops the navigation stack
      /// only when a handler was pushed.
      /// </summary>
      KeyEventHandler mKeyDownHandler = null;
      /// <summary>
      /// Never assigned in this class, so PostExecute never pops a key up handler.
      /// </summary>
      KeyEventHandler mKeyUpHandler = null;

      /// <summary>
      /// Defines the label for menus.
      /// </summary>
      private static Sylenix.Utils.LocString mLabel;

      /// <summary>
      /// Initializes a new instance of the <see cref="SetRotateBlankMode"/> class.
      /// </summary>
      public SetRotateBlankMode()
      {
         // The success message holds a [p1] placeholder for the rotation angle in degrees.
         this.commandMessage.UpdateImmediately = false;
         this.commandMessage.ErrorMessage = MultiLanguageUtil.TranslateStringID("Command_RotateBlank_ErrorMessage", "Blank could not be rotated.");
         this.commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_RotateBlank_MainMessage", "Blank rotated around [p1] degrees.");
         this.commandMessage.SupportMessage = MultiLanguageUtil.TranslateStringID("Command_RotateBlank_SupportMessage", "Blank(s) rotated.");
         this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.AutoHide;
      }

      /// <summary>
      /// Adds nothing beyond CanBeShown except the null guard, so the mode runs exactly when it is
      /// shown.
      /// </summary>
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
         if (cc == null || cc.Model == null)
            return false;

         // Only blank projects have a blank that can be rotated as a whole.
         if (cc.Model.GetProjectType() != ProjectType.Blank)
            return false;

         // A missing setting counts as visible; only an explicit false hides the command. A stored
         // value that is not a bool throws on the cast.
         object flag = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("blankRotationVisible");

         if (flag != null && !(bool)flag)
            return false;

         BlankModel blanks = cc.GetBlankModelFromContext(true);
         Sylenix.Dental.Blank blank = blanks?.GetBlank();
         Sylenix.Dental.BlankGeometry geom = blank?.Type?.Geom;

         // Any missing link in the context, blank, type or geometry chain hides the command.
         if (geom == null)
            return false;

         // A single-element blank is never offered for rotation.
         if (geom.IsSingleElementBlank)
            return false;

         // A system lock on the blank model hides the command.
         if (cc.IsSystemLockPresent(blanks))
            return false;

         return true;
      }

      public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
      {
         // Built lazily once and shared by all instances; the context is ignored.
         if (mLabel == null)
         {
            mLabel = new Sylenix.Utils.LocString("Form_Dialog_RotateBlank", "Rotate blank");
         }

         return mLabel;
      }

      public static string GetIconName(CommandContext cc)
      {
         return "RotateBlank";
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

         // Stored before the check so that KeyDown and the selection logic can use the context
         // even if execution is refused.
         mCc = cc;

         if (!CanBeExecuted(cc))
            return false;

         mRotateBlankControl = new RotateBlankControl();

         // The control is inserted before OKClose is subscribed, so PostExecute must unsubscribe
         // before removing it.
         SetModeOperationManager.Instance.InsertSetModeControl(mRotateBlankControl, GetLabel(cc), GetIconName(cc));

         if (mRotateBlankControl.ViewModel != null)
         {
            mRotateBlankControl.ViewModel.OKClose += OnOKClose;
         }

         mKeyDownHandler = new KeyEventHandler(KeyDown);
         // Pushed last so that PostExecute pops exactly this handler off the shared navigation
         // stack.
         cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

         return true;
      }

      public override void PostExecute(CommandContext cc)
      {
         if (mRotateBlankControl != null)
         {
            // Removes the control from the Motion Control area
            if (mRotateBlankControl.ViewModel != null)

            {
               mRotateBlankControl.ViewModel.OKClose -= OnOKClose;
            }

            // Closing and releasing come before removal from the side panel.
            mRotateBlankControl.OnClosing();
            mRotateBlankControl.OnRelease();
            SetModeOperationManager.Instance.RemoveSetModeControl(mRotateBlankControl);
         }

         // Pops the key down and key up handlers
         if (mKeyDownHandler != null)
         {
            // Pops whatever handler is on top, so it relies on no other handler having been pushed
            // after this one.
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
         return true;
      }

      /// <summary>
      /// Called when the OK is clicked on the Dialog or Enter is pressed to escape the current edit box or when value clicked by mouse left button.
      /// </summary>
      /// <param name="sender"></param>
      private void OnOKClose(object sender)
      {
         // End command when OK was clicked or Enter key was pressed or a value was clicked with left mouse button.
         FireCommandEnded();
      }

      /// <summary>
      /// This method is called when a key was pressed provided by the UI layer.
      /// </summary>
      public void KeyDown(object sender, KeyEventArgs e)
      {
         // Escape ends the mode; every other key goes on to the controller so navigation still
         // works while the panel is open.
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
