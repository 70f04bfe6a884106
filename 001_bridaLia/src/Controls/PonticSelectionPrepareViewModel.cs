/*
 * Collects the pontic positions from a list of selected objects and reports whether any of them
 * may be edited in the blank model. Change notifications for both are raised whenever the model or
 * the selection is replaced. The OK command clears the global command context's selection, and the
 * lifecycle hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using System.Runtime.CompilerServices;

using Sylenix.Dental;

namespace bridaLia.Controls
{
    public class PonticSelectionPrepareViewModel : INotifyPropertyChanged
    {
        public PonticSelectionPrepareViewModel(BlankModel model, List<object> selectedObjects)
        {
            Model = model;

            SetSelectedObjects(selectedObjects);

            OKCommand = new fmWPFBase.Commands.RelayCommand(Execute_OK);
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

        public fmWPFBase.Commands.RelayCommand OKCommand { get; set; }

        public void Execute_OK()
        {
            // Any null link in this chain means nothing is cleared and no error is raised.
            Globals.GetInstance()?.GetCommandContext()?.Selection?.Clear();
        }

        public BlankModel Model { get; private set; }
        public List<PonticPos> Pontics { get; private set; }

        public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
        {
            // The new model takes effect before the pontics are re-read, so the CanEdit
            // notification raised next reflects it.
            Model = model;
            SetSelectedObjects(selectedObjects);
        }

        /// <summary>
        /// Keeps only non-null items of type PonticPos, so a list of two pontics and one other
        /// object gives two entries; a null list gives an empty list, never null. CanEdit is
        /// notified as well because it is derived from Pontics.
        /// </summary>
        void SetSelectedObjects(List<object> selectedObjects)
        {
            var allPontic = new List<PonticPos>();
            if (selectedObjects != null)
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj != null)
                    {
                        var apos = obj as PonticPos;
                        if (apos != null)
                        {
                            allPontic.Add(apos);
                        }
                    }
                }
            }
            Pontics = allPontic;

            NotifyPropertyChanged("Pontics");
            NotifyPropertyChanged("CanEdit");
        }

        public Boolean IsReadonly
        {
            get { return true; }
        }

        /// <summary>
        /// True as soon as one non-null pontic is accepted by Model.CanEdit; a null or empty
        /// Pontics list gives false.
        /// </summary>
        public Boolean CanEdit
        {
            get
            {
                if (Pontics == null)
                {
                    return false;
                }
                foreach (var p in Pontics)
                {
                    if (p != null && Model.CanEdit(p))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // An empty name, which WPF bindings read as all properties changed, is not raised.
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
