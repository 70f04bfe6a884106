using Sylenix.Dental;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using Sylenix.Utils;
using System.Collections.Generic;
using System.Linq;
using fmInterfaceBase.Interaction.Events;

namespace bridaLia.Commands
{
  /// <summary>
  /// Interactive mode that docks a template editor control and stays open until OK, Escape or an
  /// interruption; the selection may change while it is open.
  /// </summary>
  public class SetTemplateEditorLiteMode : Command
  {

    private TemplateEditorLiteControl mTemplateEditorLiteControl = null;

    //interaction handling
    private fmInterfaceBase.Interaction.Events.KeyEventHandler mKeyDownHandler = null;
    private fmInterfaceBase.Interaction.Events.KeyEventHandler mKeyUpHandler = null;

    private static LocString mLabelEdit = null;
    private static LocString mLabelView = null;

    public SetTemplateEditorLiteMode()
    {
      this.mCanBeInterrupted = true;
      this.mCancelOnInterrupt = false;
      this.mCanSelectionBeChanged = true;
      this.mShowObjectToolTipInformation = true;
    }

    #region CommandES
    public static bool CanBeExecuted(CommandContext cc)
    {
      if (cc == null) return false;

      //Check if at least one NestedPart is selected.
      if (!CanBeShown(cc))
        return false;

      return true;
    }

    /// <summary>
    /// Get the valid parts for the edit.
    /// </summary>
    /// <param name="cc">The command context provider.</param>
    /// <returns>The valid parts list.</returns>
    public static List<NestedPart> GetParts(CommandContext cc)
    {
      // An empty list, never null, so callers can test Count directly.
      if (cc?.Model == null)
      {
        //No prerequisites for valid call of the command.
        return new List<NestedPart>();
      }

      //Get selected NetckedParts
      var partList = cc.AtLeastOneObjectSelected<NestedPart>();
      // Parts can be selected directly or through their info entries; the same part picked both
      // ways appears twice in the list, because nothing here removes duplicates.
      var partInfoList = cc.AtLeastOneObjectSelected<PartInfoEntity>();

      List<NestedPart> nParts = new List<NestedPart>();
      if (partList != null)
      {
        nParts.AddRange(partList);
      }
      if (partInfoList != null)
      {
        foreach (PartInfoEntity partInfo in partInfoList)
        {
          if (partInfo != null && partInfo.NestedPart != null)
            nParts.Add(partInfo.NestedPart);
        }
      }

      return GetValidParts(cc, nParts);
    }

    /// <summary>
    /// Filters the valid parts.
    /// </summary>
    /// <param name="cc">The command context provider.</param>
    /// <param name="parts">The parts list to filter.</param>
    /// <returns>The valid parts.</returns>
    public static List<NestedPart> GetValidParts(CommandContext cc, List<NestedPart> parts)
    {
      List<NestedPart> validParts = new List<NestedPart>();

      if (parts != null)
      {
        // Keeps only parts that are not deleted, have a Part, are editable in the model and allow
        // setting a template; a null context or model rejects every part.
        foreach (NestedPart part in parts.Where(n => n != null && n.Part != null && !n.IsDeleted()
          && cc?.Model?.CanEdit(n) == true && n.SetTemplateAllowed))
        {
          validParts.Add(part);
        }
      }

      return validParts;
    }

    /// <summary>
    /// Check if the SetTemplateEditorLite mode is readonly.
    /// </summary>
    /// <param name="cc">The command context provider.</param>
    /// <returns>True, if the control ist readonly. Otherwise false.</returns>
    private static bool IsReadOnly(CommandContext cc)
    {
      List<NestedPart> parts = GetParts(cc);

      if (parts != null)
      {
        foreach (NestedPart part in parts)
        {
          if (!part.GetToolPathsExist() && !part.GetSystemLocked() && !part.GetUserLocked())
          {
            return false;
          }
        }
      }

      return true;
    }

    public static bool CanBeShown(CommandContext cc)
    {
      if (cc == null)
      {
        return false;
      }

      List<NestedPart> parts = GetParts(cc);
      return (parts != null && parts.Count > 0);
    }

    public static LocString GetLabel(CommandContext cc)
    {

      // Label and icon switch between edit and view variants by the same test, so both must keep
      // using that same condition.
      if (CanBeExecuted(cc) && !IsReadOnly(cc))
      {
        if (mLabelEdit == null)
        {
          mLabelEdit = new LocString("Form_Dialog_EditTemplateOverwritableParams", "Edit template overwritable parameters");
        }

        return mLabelEdit;
      }
      else
      {
        if (mLabelView == null)
        {
          mLabelView = new LocString("Form_Dialog_ViewTemplateOverwritableParams", "View template overwritable parameters");
        }

        return mLabelView;
      }
    }

    public static string GetIconName(CommandContext cc)
    {
      if (CanBeExecuted(cc) && !IsReadOnly(cc))
      {
        return "ShowMillStrategyLite";
      }

      return "ShowMillStrategyViewLite";
    }

    public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
    {
      List<System.Type> all = base.GetValidCommandsInContext(cc);
      all.Add(typeof(fmHyperDent.Commands.ShowMillStrategy));
      return all;
    }

    #region Execution
    public override bool PreExecute(CommandContext cc)
    {
      if (cc == null)
      {
        return false;
      }

      // Stored before the check so the handlers below can query the context later.
      mCc = cc;

      if (!CanBeExecuted(cc))
      {
        return false;
      }

      // Insert new control.
      mTemplateEditorLiteControl = new bridaLia.Controls.TemplateEditorLiteControl();
      mTemplateEditorLiteControl.ViewModel.SetCommandContext(cc);
      // Receives the parts valid now; OnSelectionChanged refreshes the list whenever the selection
      // changes.
      mTemplateEditorLiteControl.ViewModel.SetParts(GetParts(cc));

      SetModeOperationManager.Instance.InsertSetModeControl(mTemplateEditorLiteControl, GetLabel(cc), GetIconName(cc));

      if (mTemplateEditorLiteControl.ViewModel != null)
      {
        mTemplateEditorLiteControl.ViewModel.OKClose += OnOKClose;
      }

      if (mCc.Selection != null)
      {
        mCc.Selection.Changed += OnSelectionChanged;
      }

      mKeyDownHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(KeyDown);
      // Pushed here and popped in PostExecute; the push and pop must stay paired or the navigation
      // stack goes out of step.
      cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

      return true;
    }

    public override void PostExecute(CommandContext cc)
    {
      if (mTemplateEditorLiteControl != null)
      {
        if (mTemplateEditorLiteControl.ViewModel != null)
        {
          mTemplateEditorLiteControl.ViewModel.OKClose -= OnOKClose;
        }

        // Unhooks OKClose first so closing the control cannot end the command a second time.
        mTemplateEditorLiteControl.OnClosing();
        mTemplateEditorLiteControl.OnRelease();

        // Remove set mode control.
        SetModeOperationManager.Instance.RemoveSetModeControl(mTemplateEditorLiteControl);
      }

      if (cc.Selection != null)
      {
        cc.Selection.Changed -= OnSelectionChanged;
      }

      // ***** Change the interaction behaviour to original *****
      // Pop and remove the interaction handler
      if (mKeyDownHandler != null)
      {
        cc.NavigationStack.PopKeyDownHandler();
      }
      mKeyDownHandler = null;
      // No key-up handler is ever pushed, so this pop runs only if one is added later.
      if (mKeyUpHandler != null)
      {
        cc.NavigationStack.PopKeyUpHandler();
      }
      mKeyUpHandler = null;
    }

    private void OnOKClose(object sender)
    {
      FireCommandEnded();
    }

    public override bool Execute(CommandContext cc) { return true; }
    #endregion

    void OnSelectionChanged(object sender)
    {
      if (mCc != null && mTemplateEditorLiteControl != null && mTemplateEditorLiteControl.ViewModel != null)
      {
        mTemplateEditorLiteControl.ViewModel.SetParts(GetParts(mCc));
      }
    }

    /// <summary>
    /// Key stroke handling.
    /// </summary>
    /// <param name="sender">The sender of the key event.</param>
    /// <param name="e">The key event arguments.</param>
    public void KeyDown(object sender, KeyEventArgs e)
    {
      // Keys this mode does not handle are passed on to the main controller.
      if(!KeyStroke(e.Key, e.Modifiers))
      {
        mCc.Controller?.KeyDown(sender, e);
      }
    }

    /// <summary>
    /// Event handler for key strokes.
    /// </summary>
    /// <param name="key">Key which was pressed.</param>
    /// <param name="modifiers">Modifier keys which were pressed.</param>
    /// <returns>True, if the keystroke was handled.</returns>
    public override bool KeyStroke(Keys key, ModifierKeys modifiers)
    {
      // EXIT COMMAND if Escape is pressed
      if (key == Keys.ESCAPE)
      {
        FireCommandEnded();
        return true;
      }
      // Continue processing of key stroke.
      return false;
    }
    #endregion
  }
}
