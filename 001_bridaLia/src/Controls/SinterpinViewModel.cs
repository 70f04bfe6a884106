/*
 * Loads the sintering-pin profiles for the material of the blank in the current command context
 * into a bindable collection, picks a default profile, and keeps a SetSinterPin command in step
 * with the selection. OnLoaded calls GetProfiles, which replaces Collection and sets SelectedItem.
 * Each new SelectedItem pushes its size and angle into a SetSinterPin command that is already
 * current. SetSinterpinCommandExe starts such a command only when none is running, after ending
 * every other command, and Destroy ends all commands again. Both paths go through the one
 * CommandHandler instance that the application shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using fmUtilities;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;
using fmInterfaceBase.Commands;
using System.Collections.ObjectModel;
using fmHyperDent.Commands;
using fmInterfaceBase.AppLogic;

namespace bridaLia.Controls
{
    public class SinterpinViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<SinterPinProfile> mCollection;
        private SinterPinProfile mSelectedItem;

        public SinterpinViewModel()
        {

        }


        /// <summary>
        /// Ends every running command of the shared handler, which includes any SetSinterPin
        /// started by SetSinterpinCommandExe.
        /// </summary>
        public void Destroy()
        {
            
            CommandHandler.GetInstance().EndAllCommands();
        }

        public string Header
        {
            get
            {
                return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Operation_SetSinterPins", "Set sintering pins");
                
            }
        }

        public ObservableCollection<SinterPinProfile> Collection
        {
            get
            {
                return mCollection;
            }
            set
            {
                // Compared by reference, so assigning the same collection instance raises no
                // change notification.
                if (mCollection != value)
                {
                    mCollection = value;
                    NotifyPropertyChanged("Collection");
                }
            }
        }

        public SinterPinProfile SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                // Only a different profile instance does anything. A running SetSinterPin command
                // receives the new diameter and angle before bound views are notified.
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    UpdateSinterpinCommandParameters();
                    NotifyPropertyChanged("SelectedItem");

                }
            }

        }

        private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "...")
            {
                
            }
        }


        public void OnLoaded()
        {
            GetProfiles();
        }

        /// <summary>
        /// Fills Collection and chooses SelectedItem. With a material on the context's blank, only
        /// that material's profiles are requested; otherwise all of them are. Null entries are
        /// dropped and the rest keep their sorted order. A default is searched for only when a
        /// material is known. The selection falls back in this order: the chosen default, then the
        /// first listed profile, then the profile set's own default placed alone in a new
        /// collection. If even that is null, SelectedItem keeps its earlier value.
        /// </summary>
        void GetProfiles()
        {
            try
            {
                SinterPinProfile defaultSelection = null;
                SinterPinProfileSet profileSet = new SinterPinProfileSet();

                Blank blank = Globals.GetInstance().GetCommandContext().GetBlankFromContext();
                Material mat = blank?.Mat;
                SinterPinProfile[] profiles = mat != null ? profileSet.GetAll(mat) : profileSet.GetAll();

                List<SinterPinProfile> profilesList = new List<SinterPinProfile>();                

                if (profiles != null && profiles.Length > 0)
                {
                    // Sorted by the profiles' own comparison, so the default search below sees
                    // them in list order.
                    Array.Sort(profiles);

                    foreach (SinterPinProfile profile in profiles)
                    {
                        if (profile != null)
                        {
                            profilesList.Add(profile);
                            if (mat != null)
                            {
                                if (profileSet.IsADefault(profile))
                                {
                                    // Among several defaults the first one found is kept, unless
                                    // it has a group material and a later one has a specific
                                    // material. Example: sorted defaults A (group) then B
                                    // (specific) gives B, and B then A also keeps B. If either
                                    // material is null, the later default simply replaces the
                                    // earlier one.
                                    if (defaultSelection != null && defaultSelection.Mat != null && profile.Mat != null)
                                    {
                                        if (defaultSelection.Mat.IsAGroup && !profile.Mat.IsAGroup)
                                        {
                                            defaultSelection = profile;
                                        }
                                    }
                                    else
                                    {
                                        defaultSelection = profile;
                                    }
                                }

                            }
                        }


                    }
                }

                Collection = new ObservableCollection<SinterPinProfile>(profilesList);

                if (defaultSelection != null)
                {
                    SelectedItem = defaultSelection;
                }
                else if (Collection != null && Collection.Count > 0)
                {
                    SelectedItem = Collection[0];
                }
				else
				{
                    SinterPinProfile dp = profileSet.GetDefaultSinterPinProfile();
                    if (dp != null)
                    {
                        Collection = new ObservableCollection<SinterPinProfile>();
                        Collection.Add(dp);
                        SelectedItem = Collection[0];
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }


        /// <summary>
        /// Starts the sintering-pin command for the current selection. If a SetSinterPin command is
        /// already current, nothing happens, because the SelectedItem setter keeps its parameters
        /// up to date. Otherwise every running command is ended first, and a new SetSinterPin is
        /// executed with the current diameter, angle, offset and max-length values.
        /// </summary>
        public void SetSinterpinCommandExe()
        {
            if (CommandHandler.GetInstance() != null)
            {
                if (CommandHandler.GetInstance().CurrentCommand != null && CommandHandler.GetInstance().CurrentCommand.GetType().Equals(typeof(SetSinterPin)))
                {
                    
                    return;
                }
                else if (CommandHandler.GetInstance().CurrentCommand != null)
                {
                    
                    Type t = CommandHandler.GetInstance().CurrentCommand.GetType();
                }


                if (CommandHandler.GetInstance() != null)
                {
                    
                    CommandHandler.GetInstance().EndAllCommands();
                }
                CommandHandler.GetInstance().CommandExe(new SetSinterPin(false, Diameter, Angle, Offset, MaxLength));
            }
           
        }


        /// <summary>
        /// Copies diameter, angle, offset and max length into the current command, but only when
        /// that command is a SetSinterPin. Any other command, or none, leaves everything untouched.
        /// </summary>
        private void UpdateSinterpinCommandParameters()
        {
            if (CommandHandler.GetInstance() != null &&
                CommandHandler.GetInstance().CurrentCommand != null)
            {
                fmInterfaceBase.Commands.Command command = CommandHandler.GetInstance().CurrentCommand;
                if (command is SetSinterPin)
                {
                    (command as SetSinterPin).Angle = Angle;
                    (command as SetSinterPin).Diameter = Diameter;
                    (command as SetSinterPin).Offset = Offset;
                    (command as SetSinterPin).MaxLength = MaxLength;
                    
                }
            }
        }

        /// <summary>
        /// Diameter handed to the command: the selected profile's Size, or 0.0 when nothing is
        /// selected.
        /// </summary>
        double Diameter
        {
            get
            {
                if (SelectedItem == null)
                {
                    return 0.0;
                }
                return SelectedItem.Size;
            }
        }

        /// <summary>
        /// The selected profile's angle, or 0.0 when nothing is selected.
        /// </summary>
        double Angle
        {
            get
            {
                if (SelectedItem == null)
                {
                    return 0.0;
                }
                return SelectedItem.Angle;
            }
        }

        double Offset
        {
            get
            {
                return 0.0;
            }
        }

        public bool MaxLength
        {
            get
            {
                return false;
            }
        }

        #region Notify Property Changed Members

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
