/*
 * Exposes to WPF bindings the pontic positions found in a mixed list of selected objects, and
 * whether the domain model lets any of them be edited. The constructor and UpdateFromModel both
 * store the model and then refilter the selection through SetSelectedObjects, which raises change
 * notifications so bound views refresh. The OK command clears the global command context's
 * selection.
 */
using Sylenix.Dental;
using fmWPFBase;
using fmWPFBase.Commands;
using System.Collections.Generic;
using System.ComponentModel;

namespace bridaLia.Controls
{
    //==========================================================================
    public class PonticSelectionViewModel : INotifyPropertyChanged
    {
        private DomainModel mModel;
        private List<PonticPos> mPontics;
        public PonticSelectionViewModel(DomainModel model, List<object> selectedObjects)
        {
            this.mModel = model;
            SetSelectedObjects(selectedObjects);
            OKCommand = new RelayCommand(Execute_OK);
        }

        //--------------------------------------------------------------
        public void OnLoaded()
        {
        }
        public void OnClosing()
        {
        }
        public void OnRelease()
        {
        }
        //--------------------------------------------------
        public RelayCommand OKCommand { get; set; }
        public void Execute_OK()
        {
            // Each null-conditional step turns this into a no-op when there is no global instance,
            // command context or selection.
            Globals.GetInstance()?.GetCommandContext()?.Selection?.Clear();
        }
        //--------------------------------------------------
        public DomainModel Model { get => mModel; }
        public List<PonticPos> Pontics { get => mPontics; }
        //---------------------------------------------------------
        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            // The model is replaced before refiltering because the CanEdit notification raised
            // there makes bindings call Model.CanEdit, which must see the new model.
            this.mModel = model;
            SetSelectedObjects(selectedObjects);
        }
        //----------------------------------------------------------
        private void SetSelectedObjects(List<object> selectedObjects)
        {
            // A new list replaces the previous one on every call rather than adding to it. A null
            // input gives an empty list, and entries that are null or not PonticPos are dropped,
            // so [pontic, null, "x"] yields one pontic.
            List<PonticPos> pontics = new List<PonticPos>();

            if (selectedObjects != null)
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj != null)
                    {
                        PonticPos pontic = obj as PonticPos;
                        if (pontic != null)
                        {
                            pontics.Add(pontic);
                        }
                    }
                }
            }

            this.mPontics = pontics;

            NotifyPropertyChanged("Pontics");
            // CanEdit is computed from Pontics, so it has to be re-announced whenever Pontics
            // changes.
            NotifyPropertyChanged("CanEdit");
        }
        //--------------------------------------------------
        public bool IsReadonly { get => true;}
        //--------------------------------------------------------------
        public bool CanEdit { get
            {
                if(Pontics == null)
                {
                    return false;
                }
                // Returns true at the first non-null pontic the model reports as editable. An
                // empty list, or one where none qualify, gives false.
                foreach(var pontic in Pontics)
                {
                    if(pontic != null)
                    {
                        if(Model.CanEdit(pontic))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        //--------------------------------------------------
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
