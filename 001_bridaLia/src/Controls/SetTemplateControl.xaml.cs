/*
 * Provides a WPF control and its view model for choosing one mill strategy profile and applying it
 * to a set of nested parts. The host passes a command context through SetCommandContext and then
 * the parts through SetParts. Each new Parts collection rebuilds the list of distinct part types,
 * the list of profiles valid for all of them, and a preselected profile shared by the parts'
 * current strategies. When the user picks a different profile, it is assigned to every eligible
 * part's strategy inside one undo transaction. The OK command raises OKClose so the host can close
 * the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Commands;

namespace bridaLia.Controls
{
  /// <summary>
  /// SetTemplateControl.xaml 的交互逻辑
  /// </summary>
  public partial class SetTemplateControl : UserControl
  {
    /// <summary>
    /// Creates its own view model as DataContext, so the ViewModel property is non-null until
    /// DataContext is replaced.
    /// </summary>
    public SetTemplateControl()
    {
      InitializeComponent();
      DataContext = new SetTemplateViewModel();
      Loaded += OnLoadedFirst;
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
    }

    private void OnLoadedFirst(object sender, RoutedEventArgs e)
    {
      // The handler removes itself, so the view model's OnLoaded runs only on the first Loaded
      // event, not each time the control is loaded again.
      Loaded -= OnLoadedFirst;
      ViewModel?.OnLoaded();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }

    public SetTemplateViewModel ViewModel => (DataContext as SetTemplateViewModel);

    public void OnClosing()
    {
      // Detaches all three handlers before forwarding to the view model, so no load or unload
      // events reach this control after it closes.
      Loaded -= OnLoadedFirst;
      Loaded -= OnLoaded;
      Unloaded -= OnUnloaded;
      ViewModel?.OnClosing();
    }

    public void OnRelease()
    {
      ViewModel?.OnRelease();
    }
  }

  /// <summary>
  /// Holds the part, part-type and profile state that the control binds to.
  /// </summary>
  public class SetTemplateViewModel : INotifyPropertyChanged
  {
    private CommandContext mCc;

    private ObservableCollection<NestedPart> mParts;

    private List<IPartType> mPartTypes;

    private ObservableCollection<MillStrategyProfile> mProfiles;

    private MillStrategyProfile mSelectedProfile;

    /// <summary>
    /// Set while OnPartsChanged rebuilds the lists, so that its own assignment of SelectedProfile
    /// does not apply a template to the parts.
    /// </summary>
    private bool mIsSelectedProfileInit;

    public SetTemplateViewModel()
    {
      OkCommand = new RelayCommand(Execute_Ok);
    }

    public RelayCommand OkCommand { get; set; }

    public void Execute_Ok()
    {
      OnOK();
    }

    public void OnOK()
    {
      // The view model itself is passed as the sender.
      OKClose?.Invoke(this);
    }

    public delegate void OKCloseHandler(object sender);
    public event OKCloseHandler OKClose;

    #region Init Operations
    /// <summary>
    /// Must be called before SetParts, because OnPartsChanged returns early without a model and
    /// leaves PartTypes and Profiles unchanged.
    /// </summary>
    public void SetCommandContext(CommandContext cc)
    {
      mCc = cc;
    }

    public void SetParts(List<NestedPart> nestedParts)
    {
      // A null list becomes an empty collection, which still runs the rebuild and clears PartTypes
      // and Profiles.
      Parts = 
        nestedParts != null
          ? new ObservableCollection<NestedPart>(nestedParts)
          : new ObservableCollection<NestedPart>();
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

    #region Parts
    public ObservableCollection<NestedPart> Parts
    {
      get => mParts;
      set
      {
        // Both collections are copied to lists, so the rebuild works on a fixed copy. The copy of
        // the incoming value is passed as the first argument and the previous collection's copy as
        // the second.
        var oldValues = value?.ToList();
        var oldOldValues = mParts?.ToList();
        mParts = value;
        NotifyPropertyChanged(@"Parts");
        OnPartsChanged(oldValues, oldOldValues);
      }
    }

    public List<IPartType> PartTypes
    {
      get => mPartTypes;
      set
      {
        mPartTypes = value;
        NotifyPropertyChanged(@"PartTypes");
      }
    }

    /// <summary>
    /// Only the first argument is read. A part counts only if it is non-null, has a Part, is
    /// editable in the model and allows templates.
    /// </summary>
    private void OnPartsChanged(List<NestedPart> newValues, List<NestedPart> oldValues)
    {
      try
      {
        mIsSelectedProfileInit = true;
        var model = mCc?.Model;
        if (model == null)
        {
          return;
        }
        var mat = mCc?.GetBlankFromContext()?.Mat;
        List<IPartType> partTypes = new List<IPartType>();

        if (newValues != null)
        {
          // Adds each eligible part's type once, using EqualsPartType to drop types already
          // collected.
          foreach (var n in newValues.Where(n => n != null && n.Part != null && model.CanEdit(n) && n.SetTemplateAllowed && !partTypes.Any(p => p != null && p.EqualsPartType(n.Part.Type))))
          {
            partTypes.Add(n.Part.Type);
          }
        }
        PartTypes = partTypes;

        // Same Part Type?
        IPartType sameT = null;
        bool bSame = false;
        // sameT keeps the first type and ends as null unless every type has the same
        // IdentifierString. For example, types A, A give A, while A, B give null.
        foreach (var t in PartTypes.Where(p => p != null))
        {
          if (sameT == null)
          {
            sameT = t;
            bSame = true;
          }
          else if (sameT.IdentifierString != t.IdentifierString)
          {
            bSame = false;
          }
        }

        if (!bSame)
        {
          sameT = null;
        }

        var profiles = new List<MillStrategyProfile>();
        // Asks for strategies valid for the shared type, or for null when the types are mixed,
        // with the blank material and the machine tool. With no part types, no query is made and
        // Profiles ends up empty.
        var validprofiles = PartTypes.Count > 0 ? FilterOperations.GetValidMillStrategies(sameT, mat, model.GetMachinetool()) : null;
        if (validprofiles != null)
        {
          // Keeps only profiles that can be assigned to the part-dependent template of every
          // collected type.
          foreach (var v in validprofiles.Where(v => v != null && PartTypes.All(p => p != null && v.IsAssignableTo(MillTemplateType.PartTypeDependent(p)))))
          {
            profiles.Add(v);
          }
        }
        Profiles = new ObservableCollection<MillStrategyProfile>(profiles);
        // Runs while the init flag is still set, so the preselection it makes does not write to
        // any part.
        FindCommonProfile(model, newValues);
      }
      finally
      {
        mIsSelectedProfileInit = false;
      }
    }

    /// <summary>
    /// Preselects a base profile only when every eligible part with a strategy uses the same base
    /// profile. On the first mismatch the loop stops and no profile is preselected.
    /// </summary>
    private void FindCommonProfile(DomainModel model, List<NestedPart> nParts)
    {
      if (model == null)
      {
        return;
      }
      MillStrategyProfile commonProfile = null;
      MillStrategy singleStrategy = null;
      var strategies = new List<MillStrategy>();
      bool bNotBaseProfile = false;
      if (nParts != null)
      {
        foreach (var np in nParts.Where(n => n != null && n.Part != null && model.CanEdit(n) && n.SetTemplateAllowed))
        {
          singleStrategy = np.MillStrategy;
          if (singleStrategy != null)
          {
            strategies.Add(singleStrategy);
            if (singleStrategy.BaseProfile != null)
            {
              if (commonProfile == null)
              {
                commonProfile = singleStrategy.BaseProfile;
              }
              else if (commonProfile != singleStrategy.BaseProfile)
              {
                commonProfile = null;
                singleStrategy = null;
                break;
              }
              if (!bNotBaseProfile && !singleStrategy.IsEqualToBaseProfile())
              {
                bNotBaseProfile = true;
              }
            }
          }
        }
      }

      if (commonProfile != null)
      {
        // Moves the common profile to the front of the list. It is inserted at position 0 even if
        // Remove did not find it.
        Profiles.Remove(commonProfile);
        Profiles.Insert(0, commonProfile);
        NotifyPropertyChanged(@"Profiles");
      }

      SelectedProfile = commonProfile;
    }

    public ObservableCollection<MillStrategyProfile> Profiles
    {
      get => mProfiles;
      set
      {
        mProfiles = value;
        NotifyPropertyChanged(@"Profiles");
      }
    }

    public MillStrategyProfile SelectedProfile
    {
      get => mSelectedProfile;
      set
      {
        // Assigning the value that is already selected does nothing, so reselecting the same
        // profile does not reapply it.
        if (mSelectedProfile != value)
        {
          var newValue = value;
          var oldValue = mSelectedProfile;
          mSelectedProfile = value;
          NotifyPropertyChanged(@"SelectedProfile");
          OnSelectedProfileChanged(newValue, oldValue);
        }
      }
    }

    /// <summary>
    /// A user pick applies the template to every eligible part in Parts that has a mill strategy,
    /// inside one undo transaction so that a single undo reverts them all.
    /// </summary>
    private void OnSelectedProfileChanged(MillStrategyProfile newValue, MillStrategyProfile oldValue)
    {
      if (!mIsSelectedProfileInit)
      {
        var model = mCc?.Model;
        if (Parts != null && newValue != null && model != null)
        {
          model.GetUndoManager().StartTransaction();
          foreach (var p in Parts.Where(n => n != null && n.Part != null && model.CanEdit(n) && n.SetTemplateAllowed && n.MillStrategy != null))
          {
            var bVal = p.UpdateDependents;
            try
            {
              // Dependent updates are turned off while Assign runs and the previous setting is
              // restored in finally, even if Assign throws.
              p.UpdateDependents = false;
              p.MillStrategy.Assign(newValue);
            }
            finally
            {
              p.UpdateDependents = bVal;
            }
          }
          model.GetUndoManager().CommitTransaction();
        }
      }
    }

    #endregion

    /// <summary>
    /// The property name is passed as a literal string, so renaming a property requires changing
    /// its string as well.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
