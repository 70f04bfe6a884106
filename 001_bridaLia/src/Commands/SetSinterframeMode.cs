using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using System;
using System.Collections.Generic;

namespace bridaLia.Commands
{
   using fmHyperDent.Commands;
   using bridaLia.Controls;
   using bridaLia.Operation;

   /// <summary>
   /// Defines a command to show the sinter frame mode.
   /// </summary>
   public class SetSinterframeMode : Command
   {
      /// <summary>
      /// Defines the motion control type.
      /// </summary>
      SinterframeControl mSinterframeSetControl = null;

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
      private static Sylenix.Utils.LocString mLabel;

      /// <summary>
      /// Initializes a new instance of the <see cref="SetSinterframeMode"/> class.
      /// </summary>
      public SetSinterframeMode()
      {
         // The mode stays open through interruptions and selection changes.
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

         // The feature check must pass first; the app setting can then only hide it further.
         bool visible = Sylenix.Dental.hyperDENT.cl("sinterframe");

         if (visible)
         {
            object flag = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("opConnectorPanelSinterFrameVisible");
            // A missing setting counts as true; a stored value that is not a bool throws on the
            // cast.
            visible = flag != null ? (bool)flag : true;
         }

         if (!visible)
            return false;

         var blanks = cc.GetBlankModelFromContext(true);
         var blank = blanks?.GetBlank();
         var mat = blank?.Mat;

         // Sinter frames apply only to materials that need scaling.
         if (!(mat?.ScalingRequired ?? false))
            return false;

         var parts = blanks?.GetParts();
         if (!(parts != null && parts.Length > 0))
            return false;

         // Shown if any one part comes from a bridge, partial or bite splint type; parts with no
         // type are skipped.
         foreach (var nestedPart in parts)
         {
            var part = nestedPart?.Part;
            var type = part?.Type;

            if (type != null)
            {
               if (type.IsFromBaseType(Sylenix.Dental.PartType.CopingBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.CrownBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.AbutmentBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.AbutmentCrownBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.OnlayBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.OnlayCrownBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.Bitesplint())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.LowerPartial())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.UpperPartial())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.SecondaryTelescopeBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.BitesplintTooth())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.ReducedAbutmentCrownBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.VeneerBridge())
                   || type.IsFromBaseType(Sylenix.Dental.PartType.ThimbleBridge()))
                  return true;
            }
         }

         // Nested parts are present but none has a supported type.
         return false;
      }

      public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
      {
         if (mLabel == null)
         {
            mLabel = new Sylenix.Utils.LocString("Form_Operation_SetSinterFrame_Set", "Set sinter frame");
         }

         return mLabel;
      }

      public static string GetIconName(CommandContext cc)
      {
         return "ShowOperationSinterframePanel";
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

         // Placing, moving and deleting frames and their context-menu actions may run inside this
         // mode.
         types.Add(typeof(SetSinterFrame));
         types.Add(typeof(MoveSinterFrame));
         types.Add(typeof(DeleteSinterFrame));

         //Context Menu
         types.Add(typeof(SelectedSinterFrames));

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

         // A fresh control each time; PostExecute releases it and takes it out of the panel.
         mSinterframeSetControl = new SinterframeControl();

         SetModeOperationManager.Instance.InsertSetModeControl(mSinterframeSetControl, GetLabel(cc), GetIconName(cc));

         if (mSinterframeSetControl.ViewModel != null)
         {
            mSinterframeSetControl.ViewModel.OKClose += OnOKClose;
         }

         mKeyDownHandler = new KeyEventHandler(KeyDown);
         // Has to match the pop in PostExecute so the navigation stack stays balanced.
         cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

         return true;
      }

      public override void PostExecute(CommandContext cc)
      {
         if (mSinterframeSetControl != null)
         {
            // Removes the control from the Motion Control area
            if (mSinterframeSetControl.ViewModel != null)
            {
               mSinterframeSetControl.ViewModel.OKClose -= OnOKClose;
            }

            mSinterframeSetControl.OnClosing();
            mSinterframeSetControl.OnRelease();
            SetModeOperationManager.Instance.RemoveSetModeControl(mSinterframeSetControl);
         }

         // Pops the key down and key up handlers
         if (mKeyDownHandler != null)
         {
            // Pops the top handler, which should be the one pushed in PreExecute.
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
         // The frame is set inside this mode, so the panel's view model finds its SetSinterFrame
         // running when it loads and keeps it in step instead of ending the mode.
         CommandHandler.GetInstance().CommandExe(new SetSinterFrame());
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
      /// This method is called when a key was pressed provided by the UI layer.
      /// </summary>
      public void KeyDown(object sender, KeyEventArgs e)
      {
         // Escape ends the mode; other keys go on to the controller.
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
