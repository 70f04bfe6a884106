/*
 * Presents the part tags found in a selection so they can be edited together, and manages the tag
 * profiles offered for their materials. Selected objects are filtered to PartTag instances. Each
 * getter reports the value the tags share, preferring the tags the model lets you edit, and clears
 * its Is...Equal flag when they differ. Each setter writes to every editable tag. After each
 * selection change the profile list is rebuilt from TagProfileSet for the selection's materials.
 * Choosing a profile pushes its text height onto the tags, and any manual edit clears the chosen
 * profile. SaveAsProfile runs a WinForms dialog that stores the current values as a new or
 * overwritten profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using fmWPFBase.Commands;
using fmInterfaceBase.Commands;
using bridaLia.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using System.Windows.Forms;
using fmInterfaceBase.Windows.Dialogs;
using fmUtilities;
using System.Text;
using System.ComponentModel;
using bridaLia.DataBinding;
using fmWPFBase.Interfaces;
using fmInterfaceBase;
using fmWPFBase.Utilities;
using Xceed.Wpf.Toolkit;
using InfoBox;
using System.Collections.ObjectModel;

namespace bridaLia.Controls
{
  public class PartTagSelectionViewModel : INotifyPropertyChanged
  {
    #region variables

    /// <summary>
    /// Set while the view model pushes state to the view, during UpdateFromModel and
    /// SetParametersFromProfile. Every property setter returns at once while it is true, so a
    /// setter triggered by those notifications neither writes to the tags nor clears the selected
    /// profile.
    /// </summary>
    private bool mIsUpdateFromModelActive = false;
    private PartTagProfileItem mSelectedPartTagProfile = null;
    private ObservableCollection<PartTagProfileItem> mPartTagProfiles = null;
    /// <summary>
    /// Names of the user-defined profiles handed to the save dialog. OnComboBoxProfileNameSelected
    /// indexes into this list, so it is filled before the dialog is shown.
    /// </summary>
    private List<string> mAllProfileNames = null;
    /// <summary>
    /// These controls exist only while SaveAsProfile's dialog is open. Its finally block disposes
    /// the combo box and text box and sets them to null, and OnMaterials_SelectedIndexChanged
    /// checks the text box for null.
    /// </summary>
    private ComboBox mComboboxMaterials = null;
    private TextBox mTextBoxSelectedMaterial = null;
    private CheckBox mCheckBoxDefault = null;

    #endregion

    #region properties

    /// <summary>
    /// Side outputs of the getters FontType, OutlineClosed, TextHeight and TextContent. Each getter
    /// resets its flag to true and clears it when a later tag differs from the first, so a flag is
    /// current only after its getter has run.
    /// </summary>
    public bool IsFontTypeEqual { get; private set; } = true;
    public bool IsOutlineClosedEqual { get; private set; } = true;
    public bool IsTextHeightEqual { get; private set; } = true;
    public bool IsTextContentEqual { get; private set; } = true;

    #endregion

    #region interface

    /// <summary>
    /// Builds the commands, then takes the selection, which also loads the profile list for the
    /// materials of the selected tags.
    /// </summary>
    public PartTagSelectionViewModel(DomainModel model, List<object> selectedObjects)
    {
      // set variables
      this.Model = model;

      this.SaveAsProfileCommand = new RelayCommand(Execute_SaveAsProfile, CanExecute_SaveAsProfile);
      this.PartTagSettingsCommand = new RelayCommand(Execute_PartTagSettings);
      this.OKCommand = new RelayCommand(Execute_OK);

      // update selected parts
      SetSelectedObjects(selectedObjects);
    }

    /// <summary>
    /// Replaces the model and the selection, then re-announces the four editable values plus
    /// TextHeightText. The flag is cleared in finally, so an exception in SetSelectedObjects or in
    /// a handler cannot leave every setter blocked.
    /// </summary>
    public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
    {
      try
      {
        mIsUpdateFromModelActive = true;

        this.Model = model;

        // update selected parts
        SetSelectedObjects(selectedObjects);

        NotifyPropertyChanged("FontType");
        NotifyPropertyChanged("OutlineClosed");
        NotifyPropertyChanged("TextHeight");
        NotifyPropertyChanged("TextHeightText");
        NotifyPropertyChanged("TextContent");
      }
      finally
      {
        mIsUpdateFromModelActive = false;
      }
    }

    /// <summary>
    /// Keeps only PartTag entries. A null list, or one without tags, yields an empty (never null)
    /// PartTags list, so CanEdit becomes false and GetProfiles falls back to the profiles of all
    /// materials.
    /// </summary>
    private void SetSelectedObjects(List<object> selectedObjects)
    {
      var values = new List<PartTag>();
      if (selectedObjects != null)
      {
        foreach (object c in selectedObjects)
        {
          PartTag partTag = c as PartTag;
          if (partTag != null)
            values.Add(partTag);
        }
      }

      this.PartTags = values;
      NotifyPropertyChanged("PartTags");
      NotifyPropertyChanged("CanEdit");

      // Runs last because the profile list depends on the materials of the tags just stored.
      GetProfiles();
    }

    public void OnLoaded()
    {
    }

    public void OnClosing()
    {
    }

    public void OnRelease()
    {
    }

    #endregion

    #region profile

    public RelayCommand SaveAsProfileCommand { get; set; }

    private void Execute_SaveAsProfile()
    {
      SaveAsProfile();
    }

    private bool CanExecute_SaveAsProfile()
    {
      return true;
    }

    public RelayCommand PartTagSettingsCommand { get; set; }

    /// <summary>
    /// Opens the part identification settings through the command handler, then reloads the profile
    /// list so it matches what is stored once the dialog has closed.
    /// </summary>
    public void Execute_PartTagSettings()
    {
      CommandHandler commandHandler = CommandHandler.GetInstance();
      if (commandHandler == null)
        return;

      commandHandler?.CommandExe(new PartIdentificationSettingsDialog());

      ResumeMode();
    }

    public RelayCommand OKCommand { get; set; }

    /// <summary>
    /// Confirms by clearing the command context's current selection. Nothing is written to the tags
    /// here because the setters have already applied each value.
    /// </summary>
    public void Execute_OK()
    {
      fmInterfaceBase.Commands.CommandContext commandContext = Globals.GetInstance()?.GetCommandContext();
      commandContext?.Selection?.Clear();
    }

    public void ResumeMode()
    {
      // update part identification profiles
      GetProfiles();
    }

    #endregion

    #region common properties

    public DomainModel Model { get; private set; }

    public List<PartTag> PartTags { get; private set; }

    /// <summary>
    /// Recomputed on every access. Nulls are removed first, then AllEditablePartTags keeps the tags
    /// Model.CanEdit accepts. AllGetPartTags feeds all getters: the editable tags if at least one
    /// exists, otherwise all tags. Example: if two of three selected tags are editable, FontType
    /// reads only those two. If none were editable it would read all three, while CanEdit stays
    /// false.
    /// </summary>
    public IEnumerable<PartTag> AllPartTags => PartTags?.Where(c => c != null);

    public IEnumerable<PartTag> AllEditablePartTags => AllPartTags?.Where(c => Model.CanEdit(c));

    public IEnumerable<PartTag> AllGetPartTags => (AllEditablePartTags != null && AllEditablePartTags.Count() > 0) ? AllEditablePartTags : AllPartTags;

    public bool CanEdit => (AllEditablePartTags?.Any()).GetValueOrDefault();

    #endregion

    #region profile properties

    /// <summary>
    /// Distinct materials of the tags' nested-part blanks, in selection order. A tag whose part,
    /// blank or material is missing contributes nothing, and duplicates are found with
    /// List.Contains, so material equality decides.
    /// </summary>
    public List<Material> CurrentMaterials
    {
      get
      {
        List<Material>
            materials = new List<Material>();
        if (PartTags != null)
        {
          foreach (PartTag o in PartTags)
          {
            if (o == null)
              continue;
            Material material = o.NestedPart?.Blank?.Mat;
            if (material != null && !materials.Contains(material))
              materials.Add(material);
          }
        }
        return materials;
      }
    }

    /// <summary>
    /// Returns the first considered tag's font and clears IsFontTypeEqual if any later tag differs.
    /// With no tags it returns an empty string and the flag stays true.
    /// </summary>
    public string FontType
    {
      get
      {
        IsFontTypeEqual = true;

        if (PartTags == null)
          return string.Empty;

        string result = string.Empty;

        bool init = true;
        foreach (PartTag o in AllGetPartTags)
        {
          if (init)
          {
            result = o.FontType;
            init = false;
          }
          else
          {
            if (result != o.FontType)
              IsFontTypeEqual = false;
          }
        }

        return result;
      }
      // Writes only to editable tags, then re-notifies and drops the selected profile through
      // OnValueChanged.
      set
      {
        if (mIsUpdateFromModelActive == true)
          return;

        if (AllEditablePartTags == null)
          return;

        foreach (PartTag o in AllEditablePartTags)
        {
          o.FontType = value;
        }

        NotifyPropertyChanged("FontType");
        OnValueChanged();
      }
    }

    /// <summary>
    /// Same scheme as FontType. It returns false when there are no tags, otherwise the first tag's
    /// value.
    /// </summary>
    public bool OutlineClosed
    {
      get
      {
        IsOutlineClosedEqual = true;

        if (AllPartTags == null)
          return false;

        bool result = false;

        bool init = true;
        foreach (PartTag o in AllGetPartTags)
        {
          if (init)
          {
            result = o.OutlineClosed;
            init = false;
          }
          else
          {
            if (result != o.OutlineClosed)
              IsOutlineClosedEqual = false;
          }
        }

        return result;
      }
      set
      {
        if (mIsUpdateFromModelActive == true)
          return;

        if (AllEditablePartTags == null)
          return;

        foreach (PartTag o in AllEditablePartTags)
        {
          o.OutlineClosed = value;
        }

        NotifyPropertyChanged("OutlineClosed");
        OnValueChanged();
      }
    }

    /// <summary>
    /// Seeds the font dialog with the current shared values and, on OK, assigns both through the
    /// setters, so every editable tag is updated and notified and OnValueChanged runs for each
    /// value.
    /// </summary>
    public void EditFontType()
    {
      fmHyperDent.Settings.Dialogs.FontViewDialog dialog = new fmHyperDent.Settings.Dialogs.FontViewDialog(false, true);
      dialog.comboBoxFontTypesSetSelectedItem(FontType);
      dialog.checkBoxOutlineClosedChecked(OutlineClosed);

      if (dialog.ShowDialog() == DialogResult.OK)
      {
        FontType = dialog.FontType;
        OutlineClosed = dialog.ClosedOutline;
      }
    }

    /// <summary>
    /// Same scheme as FontType. It returns 0 only when PartTags is null, which SetSelectedObjects
    /// never leaves. With an empty selection the loop does not run and the start value 2.0 is
    /// returned.
    /// </summary>
    public double TextHeight
    {
      get
      {
        IsTextHeightEqual = true;

        if (AllPartTags == null)
          return 0;

        double result = 2.0;

        bool init = true;
        foreach (PartTag o in AllGetPartTags)
        {
          if (init)
          {
            result = o.TextHeight;
            init = false;
          }
          else
          {
            if (result != o.TextHeight)
              IsTextHeightEqual = false;
          }
        }

        return result;
      }
      // TextHeightText is announced as well because that display string is computed from
      // TextHeight.
      set
      {
        if (mIsUpdateFromModelActive == true)
          return;

        if (AllEditablePartTags == null)
          return;

        foreach (PartTag o in AllEditablePartTags)
        {
          o.TextHeight = value;
        }

        NotifyPropertyChanged("TextHeight");
        NotifyPropertyChanged("TextHeightText");
        OnValueChanged();
      }
    }

    /// <summary>
    /// Recomputed on every read. TextHeight and the application's decimal digit count (3 when
    /// Globals has no instance) go to MathUtil.Floor, followed by a space and the translated
    /// millimetre unit.
    /// </summary>
    public string TextHeightText
    {
      get
      {
        Globals globals = Globals.GetInstance();

        int nrDecimals = globals?.NrDecimalDigits ?? 3;

        StringBuilder display = new StringBuilder();
        display.Append(MathUtil.Floor(TextHeight, nrDecimals).ToString());
        display.Append(" ");
        display.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
        return display.ToString();
      }
    }

    /// <summary>
    /// Same scheme as FontType, compared on each tag's Text. An empty string is returned when there
    /// are no tags.
    /// </summary>
    public string TextContent
    {
      get
      {
        IsTextContentEqual = true;

        if (AllPartTags == null)
          return string.Empty;

        string result = string.Empty;

        bool init = true;
        foreach (PartTag o in AllGetPartTags)
        {
          if (init)
          {
            result = o.Text;
            init = false;
          }
          else
          {
            if (result != o.Text)
              IsTextContentEqual = false;
          }
        }

        return result;
      }
      // Like the other setters, this writes only to tags Model.CanEdit accepts.
      set
      {
        if (mIsUpdateFromModelActive == true)
          return;

        if (AllEditablePartTags == null)
          return;

        foreach (PartTag o in AllEditablePartTags)
        {
          o.Text = value;
        }

        NotifyPropertyChanged("TextContent");
        OnValueChanged();
      }
    }

    /// <summary>
    /// Any manual edit deselects the profile. The setter then passes null to
    /// SetParametersFromProfile, which returns at once, so the tags keep the edited values.
    /// </summary>
    private void OnValueChanged()
    {
      SelectedPartTagProfile = null;
    }

    /// <summary>
    /// Picking a different profile applies it to the tags immediately. Assigning the same item
    /// again does nothing because of the inequality check.
    /// </summary>
    public PartTagProfileItem SelectedPartTagProfile
    {
      get { return mSelectedPartTagProfile; }
      set
      {
        if (mSelectedPartTagProfile != value)
        {
          mSelectedPartTagProfile = value;
          NotifyPropertyChanged("SelectedPartTagProfile");

          SetParametersFromProfile(mSelectedPartTagProfile?.TagProfile);
        }
      }
    }

    public ObservableCollection<PartTagProfileItem> PartTagProfiles
    {
      get { return mPartTagProfiles; }
      set
      {
        if (mPartTagProfiles != value)
        {
          mPartTagProfiles = value;
          NotifyPropertyChanged("PartTagProfiles");
        }
      }
    }

    /// <summary>
    /// True when no profile is listed for the current materials, including before any list has been
    /// loaded.
    /// </summary>
    public bool UseProfileInfo => (PartTagProfiles?.Count ?? 0) == 0;

    /// <summary>
    /// Gathers the profiles for each material of the selection, or every stored profile when the
    /// selection has no material. It sorts them using TagProfile's own ordering, skips nulls and
    /// wraps each one in an item. The selection is reset before the collection is replaced so the
    /// view never holds an item of the old list, and resetting it leaves the tags untouched.
    /// </summary>
    private void GetProfiles()
    {
      List<TagProfile> allProfiles = new List<TagProfile>();
      var allTagProfiles = new TagProfileSet();

      var materials = CurrentMaterials;
      if (materials != null && materials.Count > 0)
      {
        foreach (Material material in materials)
        {
          if (material == null)
            continue;

          TagProfile[] tagProfiles = allTagProfiles.GetAll(material);
          if (tagProfiles != null)
            allProfiles.AddRange(tagProfiles);
        }
      }
      else
      {
        TagProfile[] tagProfiles = allTagProfiles.GetAll();
        if (tagProfiles != null)
          allProfiles.AddRange(tagProfiles);
      }

      var list = new List<PartTagProfileItem>();
      if (allProfiles != null && allProfiles.Count > 0)
      {
        // sort it
        allProfiles.Sort();

        foreach (var profile in allProfiles)
        {
          if (profile == null)
            continue;

          PartTagProfileItem item = new PartTagProfileItem(profile);
          list.Add(item);
        }
      }

      SelectedPartTagProfile = null;
      this.PartTagProfiles = new ObservableCollection<PartTagProfileItem>(list);
    }

    /// <summary>
    /// Applies only the profile's TextHeight to every editable tag, then re-announces all displayed
    /// values. The flag keeps those notifications from running setters back into the tags.
    /// </summary>
    private void SetParametersFromProfile(TagProfile tagProfile)
    {
      if (tagProfile == null)
        return;

      try
      {
        mIsUpdateFromModelActive = true;

        if (AllEditablePartTags != null)
        {
          foreach (var tag in AllEditablePartTags)
          {
            tag.TextHeight = tagProfile.TextHeight;
          }
        }

        NotifyPropertyChanged("FontType");
        NotifyPropertyChanged("OutlineClosed");
        NotifyPropertyChanged("TextHeight");
        NotifyPropertyChanged("TextHeightText");
        NotifyPropertyChanged("TextContent");
      }
      finally
      {
        mIsUpdateFromModelActive = false;
      }
    }

    /// <summary>
    /// Returns true only when a profile was stored. Candidate materials are those of the selection,
    /// or else every material in MaterialSet, sorted. If profiles are listed, the first one is the
    /// starting point and may be overwritten in place. Otherwise a temporary profile is created
    /// from the default profile using the current values and the first material, and it is removed
    /// again on cancel. On OK a new profile is created or an existing one overwritten, and a failed
    /// save is reported and rolled back.
    /// </summary>
    private bool SaveAsProfile()
    {
      TagProfile dummyProfile = null;
      TagProfileSet allTagProfiles = new TagProfileSet();
      bool result = false;
      bool removeDummyProfile = false;

      try
      {
        Material[] allMaterials = null;
        if (CurrentMaterials != null && CurrentMaterials.Count > 0)
        {
          allMaterials = CurrentMaterials.ToArray();
        }
        else
        {
          using (var mats = new MaterialSet())
          {
            allMaterials = mats.GetAll();
          }
        }

        // Without any material no profile can be created, so the user is told and false is
        // returned before the dialog is built.
        if (allMaterials.Length == 0)
        {
          CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_Dialog_SaveProfile_NoMaterial", "Cannot create profile: No materials have been defined."),
                                          MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                          InformationBoxButtons.OK,
                                          InformationBoxIcon.Error);
          return false;
        }

        // Sorting fixes the order of the combo box items. SelectedIndex later maps straight back
        // into allMaterials, so both must keep this order.
        Array.Sort(allMaterials);

        // get default tag profile
        if (PartTagProfiles != null && PartTagProfiles.Count > 0)
        {
          // The first listed profile is used directly, not copied, so the overwrite branch changes
          // that stored profile.
          dummyProfile = PartTagProfiles[0].TagProfile;
        }
        else
        {
          TagProfile defaultTagProfile = allTagProfiles.GetDefaultTagProfile();
          if (defaultTagProfile != null)
          {
            dummyProfile = allTagProfiles.CreateNewTagProfile(MultiLanguageUtil.TranslateStringID("Form_Dialog_SaveProfile_DefName", "NewProfile"),
                                                              defaultTagProfile.ContentType,
                                                              defaultTagProfile.ContentPattern,
                                                              defaultTagProfile.ContentMaxChars,
                                                              TextContent,
                                                              FontType,
                                                              TextHeight,
                                                              OutlineClosed,
                                                              defaultTagProfile.Occlusal,
                                                              false,
                                                              allMaterials[0]);
          }

          // Marks the start profile as temporary. It is left out of the name list, the overwrite
          // question is skipped, and on cancel it is removed from the set.
          removeDummyProfile = true;
        }

        // Reached when no profiles are listed and no default profile exists to build the temporary
        // one from.
        if (dummyProfile == null)
          return false;

        // get all user defined parameter profiles
        mAllProfileNames = GetUserDefinedTagProfiles(removeDummyProfile ? dummyProfile : null);

        DialogBase dlg = new ParameterProfileDialog(dummyProfile.Name,
                                                    mAllProfileNames?.ToArray(),
                                                    (int)Math.Round(fmInterfaceBase.Globals.StandardDataPanelWidth),
                                                    (int)Math.Round(fmInterfaceBase.Globals.StandardDataPanelLabelColumnWidth),
                                                    0);

        using (dlg)
        {
          using (fmInterfaceBase.Globals.SetFormIcon(dlg, "save"))
          {
            // add material configuration items
            var pDlg = dlg as ParameterProfileDialog;
            pDlg.ComboBoxProfileNameSelectedEvent += OnComboBoxProfileNameSelected;

            mCheckBoxDefault = pDlg.CheckBoxDefault;

            var materialNames = new string[allMaterials.Length];
            for (int i = 0; i < allMaterials.Length; i++)
            {
              materialNames[i] = allMaterials[i].Name;
            }

            mComboboxMaterials = (ComboBox)pDlg.DataPanel.CreateDataRow(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Material", "Material"),
                             "",
                             typeof(ComboBox),
                             materialNames,
                             fmInterfaceBase.Globals.StandardCustomTableLayoutPanelRowHeight,
                             true);
            // Preselects the start profile's material. The read-only text box mirrors the combo
            // box through OnMaterials_SelectedIndexChanged, which is wired only when there is more
            // than one material to choose from.
            mComboboxMaterials.SelectedItem = dummyProfile.Mat.Name;
            if (allMaterials.Length == 1)
              mComboboxMaterials.Enabled = false;
            else
              mComboboxMaterials.SelectedIndexChanged += OnMaterials_SelectedIndexChanged;

            mTextBoxSelectedMaterial = (TextBox)pDlg.FilteringPanel.CreateDataRow("",
                                                                        "",
                                                                        typeof(TextBox),
                                                                        dummyProfile.Mat.Name,
                                                                        fmInterfaceBase.Globals.StandardCustomTableLayoutPanelRowHeight,
                                                                        true);
            mTextBoxSelectedMaterial.ReadOnly = true;

            if (DialogUtil.ShowModalDialog(dlg, null) == DialogResult.OK)
            {
              // Valid because materialNames was filled from allMaterials in the same order.
              Material material = allMaterials[mComboboxMaterials.SelectedIndex];

              // A new name typed over an existing start profile creates a separate profile from
              // the default profile's content settings and the current values. A temporary start
              // profile instead goes to the overwrite branch, which gives it the typed name and
              // keeps it.
              if (!removeDummyProfile && pDlg.NewName)
              {
                TagProfile newTagProfile = null;
                TagProfile defaultTagProfile = allTagProfiles.GetDefaultTagProfile();
                if (defaultTagProfile != null)
                {
                  newTagProfile = allTagProfiles.CreateNewTagProfile(pDlg.ProfileName,
                                                                     defaultTagProfile.ContentType,
                                                                     defaultTagProfile.ContentPattern,
                                                                     defaultTagProfile.ContentMaxChars,
                                                                     TextContent,
                                                                     FontType,
                                                                     TextHeight,
                                                                     OutlineClosed,
                                                                     defaultTagProfile.Occlusal,
                                                                     false,
                                                                     material);
                }

                if (newTagProfile != null)
                {
                  try
                  {
                    allTagProfiles.SaveAll();
                  }
                  catch (System.Exception exc)
                  {
                    CustomMessageBox.ShowMessageBox(exc.Message,
                                                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                    InformationBoxButtons.OK,
                                                    InformationBoxIcon.Error);
                    // After a failed save the new profile is taken out of the set again and false
                    // is returned.
                    allTagProfiles.RemoveTagProfile(newTagProfile);
                    return result;
                  }

                  result = true;

                  if (pDlg.SetProfileAsDefault)
                    allTagProfiles.SetAsDefault(newTagProfile);
                }
              }
              else
              {
                // overwrite or update
                bool abort = false;

                // ask for overwrite
                // only if the original stuff has not been reused
                if (!removeDummyProfile)
                {
                  // Only an existing stored profile needs confirmation. Any answer other than Yes
                  // skips the write, but the profile list is still reloaded afterwards.
                  LocString locStr = new LocString("Form_Operation_SetTags_SaveProf", "Overwrite tag profile '[p1]' with the selected parameters?");
                  locStr.InsertParameter("p1", pDlg.ProfileName);

                  if (CustomMessageBox.ShowMessageBox(locStr.GetString(),
                                                       MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                                                       InformationBoxButtons.YesNo,
                                                       InformationBoxIcon.Question) != InformationBoxResult.Yes)
                    abort = true;
                }

                if (abort == false)
                {
                  // If the user picked another listed name, that profile becomes the one
                  // overwritten. If no listed item matches, the start profile is renamed instead.
                  if (pDlg.ProfileName != dummyProfile.Name)
                  {
                    foreach (PartTagProfileItem item in PartTagProfiles)
                    {
                      if (item.Name == pDlg.ProfileName)
                      {
                        dummyProfile = item.TagProfile;
                        break;
                      }
                    }
                  }

                  bool isDefault = false;
                  // isDefault records that the default mark was removed, so the rollback can
                  // restore it. The mark is dropped when the material changes or the default box
                  // is unchecked, and set again after a successful save if the box is checked.
                  if (dummyProfile.Mat != material || !pDlg.SetProfileAsDefault)
                  {
                    allTagProfiles.RemoveAsDefault(dummyProfile);
                    isDefault = true;
                  }

                  // The old values are kept so the catch block below can restore the profile if
                  // saving fails.
                  string oldName = dummyProfile.Name;
                  dummyProfile.Name = pDlg.ProfileName;

                  // initialize
                  string oldContentHolder = dummyProfile.ContentPlaceholder;
                  dummyProfile.ContentPlaceholder = TextContent;

                  string oldFontType = dummyProfile.FontType;
                  dummyProfile.FontType = FontType;

                  double oldTextHeight = dummyProfile.TextHeight;
                  dummyProfile.TextHeight = TextHeight;

                  bool oldClosedOutline = dummyProfile.OutlineClosed;
                  dummyProfile.OutlineClosed = OutlineClosed;

                  Material oldMaterial = dummyProfile.Mat;
                  dummyProfile.Mat = material;
                  
                  try
                  {
                    allTagProfiles.SaveAll();
                  }
                  catch (System.Exception exc)
                  {
                    CustomMessageBox.ShowMessageBox(exc.Message,
                                                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                    InformationBoxButtons.OK,
                                                    InformationBoxIcon.Error);
                    dummyProfile.ContentPlaceholder = oldContentHolder;
                    dummyProfile.FontType = oldFontType;
                    dummyProfile.TextHeight = oldTextHeight;
                    dummyProfile.OutlineClosed = oldClosedOutline;
                    dummyProfile.Mat = oldMaterial;
                    if (isDefault)
                      allTagProfiles.SetAsDefault(dummyProfile);

                    return result;
                  }

                  result = true;

                  if (pDlg.SetProfileAsDefault)
                    allTagProfiles.SetAsDefault(dummyProfile);
                }
              }

              // update profiles
              GetProfiles();
            }
            else
            {
              // remove temporary parameter profile
              if (removeDummyProfile)
              {
                // On cancel the temporary profile is discarded so it does not stay in the set.
                allTagProfiles.RemoveTagProfile(dummyProfile);
              }
            }

            // remove events
            pDlg.ComboBoxProfileNameSelectedEvent -= OnComboBoxProfileNameSelected;
          }
        }
      }
      finally
      {
        // Runs on every exit, including the early returns. It disposes the profile set and the
        // dialog's material controls, unhooking the combo box handler first.
        if (allTagProfiles != null)
        {
          allTagProfiles.Dispose();
          allTagProfiles = null;
        }

        if (mComboboxMaterials != null)
        {
          mComboboxMaterials.SelectedIndexChanged -= OnMaterials_SelectedIndexChanged;
          mComboboxMaterials.Dispose();
          mComboboxMaterials = null;
        }

        if (mTextBoxSelectedMaterial != null)
        {
          mTextBoxSelectedMaterial.Dispose();
          mTextBoxSelectedMaterial = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Names of the stored user-defined profiles for the first selected material, or of all
    /// profiles when there is none. The given profile is skipped, so a temporary one is not offered
    /// as an existing name. Only the first material is consulted, even when the selection spans
    /// several.
    /// </summary>
    private List<string> GetUserDefinedTagProfiles(TagProfile dummyProfile)
    {
      List<string> result = new List<string>();
      TagProfileSet allTagProfiles = new TagProfileSet();

      // all stored tag profiles
      var currMaterials = CurrentMaterials;
      Material material = (currMaterials != null && currMaterials.Count > 0) ? currMaterials[0] : null;
      TagProfile[] allStoredTagProfiles = (material != null) ? allTagProfiles.GetAll(material) : allTagProfiles.GetAll();

      if (allStoredTagProfiles != null)
      {
        for (int i = 0; i < allStoredTagProfiles.Length; i++)
        {
          if (allStoredTagProfiles[i] != null && allStoredTagProfiles[i] != dummyProfile && allStoredTagProfiles[i].IsUserdefined)
            result.Add(allStoredTagProfiles[i].Name);
        }
      }

      return result;
    }

    /// <summary>
    /// Mirrors the combo box choice into the read-only text box beside it.
    /// </summary>
    private void OnMaterials_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (mTextBoxSelectedMaterial != null && mComboboxMaterials.SelectedItem != null)
        mTextBoxSelectedMaterial.Text = mComboboxMaterials.SelectedItem.ToString();
    }

    /// <summary>
    /// selectedIndex must lie within mAllProfileNames, otherwise the indexer throws. The check box
    /// ends up checked only when a TagProfile with the same name is a default.
    /// </summary>
    private void OnComboBoxProfileNameSelected(int selectedIndex)
    {
      string item = (mAllProfileNames != null) ? mAllProfileNames[selectedIndex] : null;
      if (string.IsNullOrEmpty(item))
        return;

      if (mCheckBoxDefault != null)
      {
        mCheckBoxDefault.Checked = false;

        // find the default profile
        var allTagProfiles = new TagProfileSet();
        // Searches all stored profiles by name. Only the first match decides, and the box stays
        // unchecked if nothing matches.
        TagProfile[] allTPs = allTagProfiles.GetAll();
        if (allTPs != null)
        {
          foreach (TagProfile tp in allTPs)
          {
            if (tp == null)
              continue;

            if (tp.Name == item)
            {
              if (allTagProfiles.IsADefault(tp) == false)
                break;

              mCheckBoxDefault.Checked = true;

              break;
            }
          }
        }
      }
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name when this is called from inside a property. The explicit
    /// strings elsewhere must match the property names exactly, or bound views will not refresh.
    /// </summary>
    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
    {
      if (string.IsNullOrEmpty(propertyName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion



  }
}
