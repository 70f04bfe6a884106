/*
 * Runs the mode in which a part's occlusal insertion direction is set by aligning the view. On the
 * first load it picks the part, saves the view, shows only that part from the top, locks the
 * selection and registers the part with OperationInfo. Each load attaches the operation-info
 * handler and starts PrepareCmd_OccDir, and each unload detaches the handler. OnClosing undoes the
 * first-load setup once. SetOccDirFromView and RotateToOccDir convert directions between world and
 * part coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;              // INotifyPropertyChanged
using System.Runtime.CompilerServices;    // CallerMemberName
using System.Windows.Input;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Operation;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using InfoBox;
using Sylenix.Dental;
using fmInterfaceBase.AppLogic;

using GlobalsAppLogic = bridaLia.AppLogic;
using Globals = bridaLia.Globals;
using UtilitiesMultiLanguage = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
  public class OcclusalDirectionViewModel : PrepareModeViewModel, INotifyPropertyChanged, IOperationInfo
  {
    #region Construct/Init/Closing

    public OcclusalDirectionViewModel()
    {
    }

    public void OnLoadedFirst()
    {
      // Running commands are ended before the scene and the selection are changed for this mode.
      fmInterfaceBase.Commands.CommandHandler.GetInstance()?.EndAllCommands();

      ObjectSelection selection = mCc?.Selection;
      Sylenix.Dental.ModelScene modelScene = mCc?.Scene;

      // Get part we want to prepare
      NestedPart part = GlobalsAppLogic.PrepareObjectGlobals.Instance.PartToPrepare;
      if (part == null)
      {
        List<NestedPart> nestedParts = mCc?.AtLeastOneFreeObjectSelected<NestedPart>();
        // Falls back to the first part returned by AtLeastOneFreeObjectSelected when no part was
        // handed over.
        part = nestedParts.IsNullOrEmpty() ? null : nestedParts[0];
      }
      MakeSurePartSelected(part);

      // Without a part or a scene, mPart and mSavedView stay null. OnClosing then restores
      // nothing, and the direction methods end in their error boxes.
      if (part?.Part != null && modelScene != null)
      {
        // Store old view
        mSavedView = modelScene.SaveView();

        mPart = part;

        // Make the selected part visible at top view
        modelScene.HideAll();
        modelScene.Show(mPart);
        modelScene.SetTopViewImmediate(new Matrix3d(), new Point3d());
        modelScene.ZoomAllImmediate();
      }

      if (selection != null)
        selection.DisableChanges = true;

      // Lets OperationInfo read mPart through GetPart until OnClosing deregisters it.
      GlobalsAppLogic.OperationInfo.Instance.RegisterPartFromOperationMode(GetPart);
    }

    public void OnLoaded()
    {
      Globals globals = Globals.GetInstance();
      if (globals !=  null)
        globals.GetOperationInfo += OnGetOperationInfo;

      StartCommand();
    }

    public void OnUnloaded()
    {
      Globals globals = Globals.GetInstance();
      if (globals != null)
        globals.GetOperationInfo -= OnGetOperationInfo;
    }

    public override void OnClosing()
    {
      // Guarded so the teardown runs only once, even when called repeatedly.
      if (mHasClosed) return;
      mHasClosed = true;

      Sylenix.Dental.ModelScene modelScene = mCc?.Scene;

      GlobalsAppLogic.OperationInfo.Instance.DeregisterPartFromOperationMode(GetPart);

      MakeSurePartSelected(mPart);
      base.OnClosing();

      // Restored last, after the base closing, to bring back the view saved in OnLoadedFirst.
      if (mSavedView != null && modelScene != null)
        modelScene.RestoreView(mSavedView);
    }

    #endregion

    #region Methods

    public void SetOccDirFromView()
    {
      Sylenix.Dental.ModelScene modelScene = mCc?.Scene;
      try
      {
        Point3d viewPoint;
        Vector3d viewRay;
        // Any failure, including a null mPart or scene, is caught below and shown in an error box.
        modelScene.GetObjectViewRayAt(mPart, 0, 0, out viewPoint, out viewRay);  // View ray points IN the view

        // The inverse of part-to-world maps the world ray into part coordinates. With an identity
        // part transformation, a ray of (0, 0, -1) is stored unchanged.
        Matrix3d worldToPart = mPart.PartToWorldTransformation.Inverse();
        mPart.Part.OcclusalInsertionDirection = worldToPart * viewRay;

        modelScene.raise_ScenePaint();
      }
      catch (Exception pExpt)
      {
        CustomMessageBox.ShowMessageBox(pExpt.Message,
                                        UtilitiesMultiLanguage.TranslateStringID("Msg_Title_Error", "Error"),
                                        InformationBoxButtons.OK,
                                        InformationBoxIcon.Error);
      }
    }

    public void RotateToOccDir()
    {
      Sylenix.Dental.ModelScene modelScene = mCc?.Scene;
      try
      {
        Vector3d partOccDir = mPart.Part.OcclusalInsertionDirection;
        // A zero-length direction counts as unset. The default is (0, 0, -1) mapped through the
        // inverse base transformation.
        if (partOccDir.Length == 0)
        {
          // baseRef relativ
          partOccDir = mPart.Part.BaseTransformation.Inverse() *
                                    new Vector3d(0, 0, -1);
        }
        // The part direction is taken back to world coordinates before the view is turned to look
        // along it.
        Vector3d worldDir = mPart.PartToWorldTransformation * partOccDir;
        modelScene.SetCustomViewDirection(worldDir.X, worldDir.Y, worldDir.Z, GraphicViewUtilities.GetGraphicViewPivotPoint());
      }
      catch (Exception pExpt)
      {
        CustomMessageBox.ShowMessageBox(pExpt.Message,
                                        UtilitiesMultiLanguage.TranslateStringID("Msg_Title_Error", "Error"),
                                        InformationBoxButtons.OK,
                                        InformationBoxIcon.Error);
      }
    }

    #endregion

    #region IOperationInfo members

    private IOperationInfo OnGetOperationInfo()
    {
      return this;
    }

    public List<object> FocusedObjectsInOperation
    {
      // A new one-item list is built on each call. It holds null while no part is set.
      get { return new List<object>() { GetPart() }; }
    }

    public Matrix3d AdditionalTrafoInOperation
    {
      get { return new Matrix3d(); }
    }

    #endregion

    #region Edit members

    private void StartCommand()
    {
      CommandHandler commands = CommandHandler.GetInstance();
      if (commands != null)
        commands.CommandExe(new Commands.PrepareCmd_OccDir());

      // Makes WPF re-evaluate CanExecute, so bound buttons reflect the newly started command.
      CommandManager.InvalidateRequerySuggested();
    }

    private NestedPart GetPart()
    {
      return mPart;
    }

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Members
    /// <summary>
    /// Set in OnLoadedFirst. This is the part whose direction is read and changed.
    /// </summary>
    protected NestedPart mPart;
    protected object mSavedView;
    private bool mHasClosed;
    #endregion
  }
}
