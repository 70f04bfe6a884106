/*
 * Exposes the currently selected nested parts to the UI bindings and keeps a cached
 * application-setting flag for connector highlighting. Parts filters the selected object list down
 * to NestedPart instances. Part, IsSinglePart and SelectedPartName all build on Parts and only
 * report something when exactly one part is selected. UpdateFromModel swaps in a new model and
 * selection and raises change notifications for the name and single-part flag. OnLoaded and
 * OnUnloaded attach and detach the settings listener that clears the cached flag, so they should
 * be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sylenix.Dental;
using Sylenix.AppBase;
using fmWPFBase.Controls;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;
using fmWPFBase.Utilities;
using bridaLia.Operation;
using System.Windows;
using fmPrintDocument;
using fmWPFBase.Interfaces;
using fmInterfaceBase.Commands;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    public class PartSelectionViewModel : INotifyPropertyChanged
    {
        #region main

        /// <summary>
        /// Cached value of the connector highlighting setting; null means it must be read again
        /// from the application settings on the next get.
        /// </summary>
        private bool? mIsConnectorHighlightingShown = null;

        public PartSelectionViewModel(DomainModel model, List<object> selectedObjects)
        {
            Model = model;
            SelectedObjects = selectedObjects;
        }

        /// <summary>
        /// Only SelectedPartName and IsSinglePart get change notifications here, so only bindings
        /// to those two are told to read the new selection again.
        /// </summary>
        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            Model = model;
            SelectedObjects = selectedObjects;
            NotifyPropertyChanged(nameof(SelectedPartName));

            NotifyPropertyChanged(nameof(IsSinglePart));
        }

        public void OnLoadedFirst()
        {
        }

        /// <summary>
        /// Each call adds one more handler, so this must be balanced by OnUnloaded to avoid
        /// duplicate notifications.
        /// </summary>
        public void OnLoaded()
        {
            //Register the event to detect the setting changed
            var properties = Sylenix.AppBase.Application.Instance?.AppSettings;
            if(properties != null)
                properties.FieldChanged += OnFieldChanged;
        }

        public void OnUnloaded()
        {
            //Unregister the event of the setting
            var properties = Sylenix.AppBase.Application.Instance?.AppSettings;
            if(properties != null)
                properties.FieldChanged -= OnFieldChanged;
        }

        public void OnClosing()
        {

        }

        public void OnRelease()
        {

        }

        public DomainModel Model { get; private set; }
        public List<object> SelectedObjects { get; private set; }

        /// <summary>
        /// Sets the part info page flag on the operation manager, then removes and re-adds every
        /// NestedPart in the live selection while selection change events are switched off.
        /// </summary>
        public void OnSelectInfos()
        {
            SelectionOperationManager.Instance.UseInfoPageForPart = true;

            var instance = ApplicationWPF.Instance;
            var context = instance?.GetCommandContext();
            var selection = context?.Selection;
            var scene = context?.Scene;

            if (selection != null)
            {

                // Keeps the caller's event setting so the finally block can restore it even if
                // Remove or Add throws.
                var isEnableSelectionChangeEvent = selection.EnableSelectionChangedEvent;
                try
                {

                    selection.EnableSelectionChangedEvent = false;

                    var objects = selection.GetObjects();
                    if (objects != null)
                    {
                        foreach (var o in objects)
                        {
                            if (o != null)
                            {
                                // Objects in the selection that are not NestedPart are left where
                                // they are.
                                var part = o as NestedPart;
                                if (part != null)
                                {
                                    selection.Remove(part);
                                    selection.Add(part);
                                }
                            }
                        }
                    }

                }
                finally
                {
                    selection.EnableSelectionChangedEvent = isEnableSelectionChangeEvent;
                }
            }
        }

        /// <summary>
        /// Builds a new list on each get; it is empty when SelectedObjects is null or contains no
        /// NestedPart, and never null.
        /// </summary>
        public List<NestedPart> Parts
        {
            get
            {
                var result = new List<NestedPart>();
                if (SelectedObjects != null)
                {
                    foreach (var o in SelectedObjects)
                    {
                        if (o != null)
                        {
                            var part = o as NestedPart;
                            if (part != null)
                            {
                                result.Add(part);
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// For example, two selected NestedParts give null, while one NestedPart mixed with other
        /// object types gives that part.
        /// </summary>
        public NestedPart Part
        {
            get
            {
                var parts = this.Parts;
                if (parts != null)
                {
                    if (parts.Count == 1)
                        return parts[0];
                }
                return null;
            }
        }


        public bool IsSinglePart
        {
            get
            {
                return (Part != null);
            }
        }

        /// <summary>
        /// Falls back to the translated "General_Filter_None" string, with "-" passed alongside,
        /// when there is no single part or that part has no inner Part.
        /// </summary>
        public string SelectedPartName
        {
            get 
            {
                var part = this.Part;

                // Standard none string
                if(part == null || part.Part == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

                return part.Part.Name;
            }
        }

        public bool IsConnectorHighlightingShown
        {
            get
            {
                if (mIsConnectorHighlightingShown == null)
                {
                    // If the setting is missing or not a bool, the flag defaults to true.
                    bool value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("useSetConnectorHighlighting") as bool? ?? true;
                    mIsConnectorHighlightingShown = value;
                }
                return mIsConnectorHighlightingShown.Value;
            }
        }


        private void OnFieldChanged(object sender, string name)
        {
            // The incoming name is compared with the lower-cased key, so the settings event is
            // expected to report field names in lower case.
            if (name == "useSetConnectorHighlighting".ToLower())
            {
                //Reset local state when change values and send the event for update the new value in the UI
                mIsConnectorHighlightingShown = null;
                NotifyPropertyChanged(nameof(IsConnectorHighlightingShown));
            }
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read twice, so a listener removed between the check and the call could
        /// raise a null reference.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
