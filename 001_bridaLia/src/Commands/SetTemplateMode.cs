using bridaLia.Controls;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using System.Windows;

namespace bridaLia.Commands
{
   using bridaLia.Operation;

   /// <summary>
   /// Shows the template set mode dialog.
   /// </summary>
   public class SetTemplateMode : Command
   {
      /// <summary>
      /// Defines the label for menus.
      /// </summary>
      private static Sylenix.Utils.LocString mLabel;

      /// <summary>
      /// Defines the motion control type.
      /// </summary>
      SetTemplateControl mSetTemplateControl;

      /// <summary>
      /// The key up event handler
      /// </summary>
      KeyEventHandler mKeyUpHandler;

      /// <summary>
      /// The key down event handler
      /// </summary>
      KeyEventHandler mKeyDownHandler;

      /// <summary>
      /// Initializes a new instance of the <see cref="SetTemplateMode"/> class.
      /// </summary>
      public SetTemplateMode()
      {
         this.mCanBeInterrupted = true;
         this.mCancelOnInterrupt = false;
         this.mCanSelectionBeChanged = true;
         // Tooltips for objects stay on so parts can be identified while choosing a template.
         this.mShowObjectToolTipInformation = true;
      }

      public static bool CanBeExecuted(CommandContext cc)
      {
         if (cc == null)
            return false;

         if (!CanBeShown(cc))
            return false;

         return true;
      }

      /// <summary>
      /// Shown whenever a context exists; no setting or project check applies.
      /// </summary>
      public static bool CanBeShown(CommandContext cc)
      {
         if (cc == null)
            return false;

         return true;
      }

      /// <summary>
      /// Shared lazily created label; the context is not used.
      /// </summary>
      public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
      {
         if (mLabel == null)
            mLabel = new Sylenix.Utils.LocString("Form_Dialog_Template", "Select template");

         return mLabel;
      }

      public static string GetIconName(CommandContext cc)
      {
         return "SelectTemplate";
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

         mSetTemplateControl = new SetTemplateControl();
         // The view model needs the context and the current parts before it is shown.
         mSetTemplateControl.ViewModel.SetCommandContext(cc);
         // Seeds the panel with the nested parts selected now; OnSelectionChanged keeps this list
         // up to date.
         mSetTemplateControl.ViewModel.SetParts(cc.AtLeastOneObjectSelected<Sylenix.Dental.NestedPart>());

         SetModeOperationManager.Instance.InsertSetModeControl(mSetTemplateControl, GetLabel(cc), GetIconName(cc));

         if (mSetTemplateControl.ViewModel != null)
            mSetTemplateControl.ViewModel.OKClose += OnOKClose;

         // Unsubscribed in PostExecute; if it stays attached, a closed mode goes on updating a
         // released control.
         if (cc.Selection != null)
            cc.Selection.Changed += OnSelectionChanged;

         // Sets the key down and key up handlers
         mKeyDownHandler = new KeyEventHandler(this.KeyDown);
         cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

         return true;
      }

      public override void PostExecute(CommandContext cc)
      {
         if (mSetTemplateControl != null)
         {
            // Removes the control from the Motion Control area
            if (mSetTemplateControl.ViewModel != null)
            {
               mSetTemplateControl.ViewModel.OKClose -= OnOKClose;
            }

            mSetTemplateControl.OnClosing();
            mSetTemplateControl.OnRelease();
            SetModeOperationManager.Instance.RemoveSetModeControl(mSetTemplateControl);
         }

         // Detached after the control is removed, so a selection change in between finds the
         // control already released.
         if (cc.Selection != null)
            cc.Selection.Changed -= OnSelectionChanged;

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
         return true;
      }

      /// <summary>
      /// Called when the OK is clicked on the Dialog or Enter is pressed to escape the current edit box.
      /// </summary>
      /// <param name="sender"></param>
      private void OnOKClose(object sender)
      {
         FireCommandEnded();
      }


      /// <summary>
      /// Called when a selection is changed
      /// </summary>
      /// <param name="sender">Defines the sender.</param>
      void OnSelectionChanged(object sender)
      {
         // Guards against the event arriving before PreExecute has finished or after teardown.
         if (mCc != null && mSetTemplateControl != null && mSetTemplateControl.ViewModel != null)
         {
            // Re-reads the selection instead of using the sender, so the panel always shows the
            // full current set of nested parts.
            mSetTemplateControl.ViewModel.SetParts(mCc.AtLeastOneObjectSelected<Sylenix.Dental.NestedPart>());
         }
      }
      /// <summary>
      /// This method is called when a key was pressed provided by the UI layer.
      /// </summary>
      public void KeyDown(object sender, KeyEventArgs e)
      {
         // Escape closes the mode; every other key falls through to the controller.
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
