/*
 * Drives the pontic step of a prepare operation for one nested part. It lists the part's pontic
 * positions behind a leading empty item, keeps the chosen item in step with the global object
 * selection in both directions, and starts the matching find-pontic command. OnLoaded builds the
 * list, listens for objects added to or removed from the part and frames the part alone in the
 * scene, and OnClosing undoes this once, ends commands and restores the saved view. Two flags stop
 * a selection change from echoing back between SelectedPontic and the selection's Changed event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Geo;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Operation;

using fmWPFBase.Utilities;

using bridaLia.DataBinding;
using bridaLia.AppLogic;
using bridaLia.Commands;

namespace bridaLia.Controls
{
    public class PonticViewModel : PrepareModeViewModel, INotifyPropertyChanged, IOperationInfo
    {
        /// <summary>
        /// The part being edited, fixed in the constructor; GetPart hands it to OperationInfo and
        /// to the list of focused objects.
        /// </summary>
        NestedPart mPart;

        /// <summary>
        /// Saved by OnLoaded before the scene is changed and restored by OnClosing; it stays null
        /// when the part or the scene was missing.
        /// </summary>
        protected object mSavedView;

        #region Constructor
        public PonticViewModel()
        {
            var selection = mCc?.Selection;
            // A part chosen for preparation takes precedence; otherwise the first free NestedPart
            // in the current selection is used, and mPart stays null if there is none.
            var pto = PrepareObjectGlobals.Instance.PartToPrepare;

            if (pto == null)
            {
                var lst = mCc?.AtLeastOneFreeObjectSelected<NestedPart>();

                if (lst?.Count > 0)
                {
                    pto = lst?.Count > 0 ? lst[0] : null;
                }
            }

            mPart = pto;

            // Only the selection is subscribed here; the part's object events are subscribed
            // later, in OnLoaded.
            if (selection != null)
            {
                selection.Changed += OnSelectionChanged;
            }
        }
        #endregion Constructor

        /// <summary>
        /// Makes OnClosing run its teardown only once.
        /// </summary>
        bool mHasClosed = false;
        public void OnLoaded()
        {
            OperationInfo.Instance?.RegisterPartFromOperationMode(GetPart);

            // Building the list sets SelectedPontic, which selects an object and starts a
            // find-pontic command before the scene is framed.
            InitializePontic();

            var part = mPart?.Part;
            if (part != null)
            {
                part.ObjectAdded += OnPartObjectAdded;
                part.ObjectRemoved += OnPartObjectRemoved;
            }

            var scene = mCc?.Scene;
            if (part != null && scene != null)
            {
                // Saved before HideAll so OnClosing can bring back the scene as it was before the
                // part was isolated.
                mSavedView = scene.SaveView();
                scene.HideAll();
                scene.Show(mPart, true);
                scene.SetBottomViewImmediate(new Matrix3d(), new Point3d(0, 0, 0));
                scene.ZoomAllImmediate();
            }
        }

        public override void OnClosing()
        {
            if (mHasClosed)
            {
                return;
            }
            mHasClosed = true;

            var selection = mCc?.Selection;
            if (selection != null)
            {
                selection.Changed -= OnSelectionChanged;
            }
            if (mPart?.Part != null)
            {
                mPart.Part.ObjectAdded -= OnPartObjectAdded;
                mPart.Part.ObjectRemoved -= OnPartObjectRemoved;
            }

            // Ends the find-pontic command started by UpdateCommand, together with any other
            // running command.
            CommandHandler.GetInstance()?.EndAllCommands();

            if (mPonticCollection != null)
            {
                foreach (var item in mPonticCollection)
                {
                    item?.Destroy();
                }
            }
            OperationInfo.Instance?.DeregisterPartFromOperationMode(GetPart);

            // make sure that we have a selected object at the end of the operation
            MakeSurePartSelected(mPart);

            base.OnClosing();

            var scene = mCc?.Scene;
            if (mSavedView != null && scene != null)
            {
                scene.RestoreView(mSavedView);
            }
        }

        void InitializePontic()
        {
            if (mPart?.Part == null)
            {
                return;
            }

            var ponticPositions = mPart.Part.GetPonticPositions();
            var pc = new ObservableCollection<PonticItem>();

            // The list starts with the empty selection item at index 0, followed by the non-null
            // positions numbered from 1, so three positions give four items; if no empty item can
            // be created, the list stays unset.
            var allPontic = PonticItem.CreateEmptySelectionItem();
            if (allPontic == null)
            {
                return;
            }
            pc.Add(allPontic);

            if (ponticPositions != null)
            {
                int i = 1;
                foreach (var p in ponticPositions)
                {
                    if (p != null)
                    {
                        pc.Add(new PonticItem(p, i));
                        ++i;
                    }
                }
            }
            PonticCollection = pc;

            var selectedItem = allPontic;
            // If the first FeatureDataObjects entry is a PonticPos in the list, it becomes the
            // first choice; FeatureDataObjects must be set before OnLoaded, otherwise the empty
            // item is chosen.
            var firstSelectedObject = !FeatureDataObjects.IsNullOrEmpty() ? FeatureDataObjects[0] : null;
            var ponticPos = firstSelectedObject as PonticPos;
            if (ponticPos != null && PonticCollection != null)
            {
                foreach (var p in PonticCollection)
                {
                    if (p != null && p.PonticPos != null && p.PonticPos == ponticPos)
                    {
                        selectedItem = p;
                        break;
                    }
                }
            }
            SelectedPontic = selectedItem;
        }

        private NestedPart GetPart()
        {
            return mPart;
        }

        /// <summary>
        /// Cached on first read, so later changes to the part's SetFeaturesAllowed are not picked
        /// up.
        /// </summary>
        Boolean? mIsFeatureDetectionAllowed;
        public Boolean IsFeatureDetectionAllowed
        {
            get
            {
                if (mIsFeatureDetectionAllowed == null)
                {
                    Boolean feat = hyperDENT.cl("featuredetect");
                    Boolean part = GetPart() != null ? GetPart().SetFeaturesAllowed : false;
                    // Both the "featuredetect" check and the part's own flag must be true; without
                    // a part the result is false.
                    mIsFeatureDetectionAllowed = feat && part;
                }
                return mIsFeatureDetectionAllowed ?? false;
            }
        }

        /// <summary>
        /// Set while a selection change is being copied into SelectedPontic, so
        /// OnSelectedPonticChanged does not push the same change back into the selection.
        /// </summary>
        private Boolean mObjectSelectionChanged = false;

        private void OnSelectionChanged(object sender)
        {
            if (sender == null)
            {
                return;
            }
            // The change came from SelectedPontic itself, so there is nothing to mirror.
            if (mSelectedPonticChanged)
            {
                return;
            }
            try
            {
                mObjectSelectionChanged = true;

                if (sender is ObjectSelection selection)
                {
                    PonticPos selectedPontic = null;
                    var objs = selection.GetObjects();
                    if (!objs.IsNullOrEmpty())
                    {
                        // If several pontic positions are selected, the last one wins.
                        foreach (var obj in objs)
                        {
                            if (obj != null)
                            {
                                var pos = obj as PonticPos;
                                if (pos != null)
                                {
                                    selectedPontic = pos;
                                }
                            }
                        }
                    }
                    // When no pontic is selected, this falls back to the empty item at index 0,
                    // which can lead UpdateCommand to start pontic creation.
                    if (selectedPontic == null)
                    {
                        SelectedPontic = !PonticCollection.IsNullOrEmpty() ? PonticCollection[0] : null;
                        return;
                    }

                    if (PonticCollection != null)
                    {
                        foreach (var item in PonticCollection)
                        {
                            if (item?.PonticPos != null && item.PonticPos == selectedPontic)
                            {
                                SelectedPontic = item;
                                return;
                            }
                        }
                        // A pontic that is not in the list leaves SelectedPontic unchanged; only a
                        // null list clears it.
                        return;
                    }
                    SelectedPontic = null;
                }
            }
            finally
            {
                mObjectSelectionChanged = false;
            }
        }

        void OnPartObjectAdded(object sender, object obj)
        {
            // Only pontic additions and removals rebuild the list; other objects on the part are
            // ignored.
            if (obj is PonticPos)
            {
                UpdatePontic();
            }
        }

        void OnPartObjectRemoved(object sender, object obj)
        {
            if (obj is PonticPos)
            {
                UpdatePontic();
            }
        }

        /// <summary>
        /// Rebuilds the list as InitializePontic does but keeps the current choice by matching its
        /// PonticPos against the new items; if that pontic was removed, the empty item is chosen
        /// instead.
        /// </summary>
        void UpdatePontic()
        {
            if (mPart?.Part == null)
            {
                return;
            }

            var sel = SelectedPontic;

            PonticItem selected = null;
            var ponticPositions = mPart.Part.GetPonticPositions();

            var pc = new ObservableCollection<PonticItem>();

            var allPontic = PonticItem.CreateEmptySelectionItem();
            pc.Add(allPontic);

            if (ponticPositions != null)
            {
                int i = 1;
                foreach (var p in ponticPositions)
                {
                    if (p != null)
                    {
                        var item = new PonticItem(p, i);
                        pc.Add(item);

                        ++i;
                        if (sel.PonticPos == p)
                        {
                            selected = item;
                        }
                    }
                }
            }
            // The setter destroys the old items, including sel, so only the matching new item is
            // used from here on.
            PonticCollection = pc;

            if (selected == null)
            {
                selected = allPontic;
            }

            SelectedPontic = selected;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public List<object> FeatureDataObjects { get; set; }

        ObservableCollection<PonticItem> mPonticCollection;
        public ObservableCollection<PonticItem> PonticCollection
        {
            get { return mPonticCollection; }
            set
            {
                // Replacing the list destroys every old item first, so no one may keep items from
                // a previous list.
                if (mPonticCollection != null)
                {
                    foreach (var item in mPonticCollection)
                    {
                        if (item != null)
                        {
                            item.Destroy();
                        }
                    }
                }
                mPonticCollection = value;

                // PonticAmountText depends on the count, so it is raised together with the list.
                NotifyPropertyChanged("PonticCollection");
                NotifyPropertyChanged("PonticAmountText");
            }
        }

        void UpdateCommand(PonticPos selPontic)
        {
            var handler = CommandHandler.GetInstance();
            if (handler == null)
            {
                return;
            }
            // A chosen pontic, or no permission for feature detection, means the selection
            // command; only the empty item with detection allowed starts pontic creation.
            if (selPontic != null || !IsFeatureDetectionAllowed)
            {
                // A running command of the right type is kept; otherwise all commands end before
                // the new one starts.
                if (!(handler.CurrentCommand is FindPontic_Selection))
                {
                    handler.EndAllCommands();
                    handler.CommandExe(new FindPontic_Selection(mPart));
                }
            }
            else
            {
                if (!(handler.CurrentCommand is FindPontic_CreatePontic))
                {
                    handler.EndAllCommands();
                    handler.CommandExe(new FindPontic_CreatePontic(mPart));
                }
            }
        }

        public string PonticAmountText
        {
            get
            {
                // The count leaves out the leading empty item: four items read " of 3" with the
                // untranslated fallback, and a null or empty list reads " of 0".
                string text = $" {MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_Of", "of")} {(!PonticCollection.IsNullOrEmpty() ? PonticCollection.Count - 1 : 0)}";
                return text;
            }
        }

        PonticItem mSelectedPontic;
        public PonticItem SelectedPontic
        {
            get { return mSelectedPontic; }
            set
            {
                // Assigning the current item again does nothing, so no selection change or command
                // restart happens.
                if (mSelectedPontic != value)
                {
                    mSelectedPontic = value;
                    OnSelectedPonticChanged(mSelectedPontic?.PonticPos);
                    UpdateCommand(mSelectedPontic?.PonticPos);
                    NotifyPropertyChanged("SelectedPonticActive");
                    NotifyPropertyChanged("SelectedPontic");
                }
            }
        }

        public void UnselectPontic()
        {
            try
            {
                // A null or empty list throws here; the exception is swallowed and the choice
                // stays as it was.
                SelectedPontic = PonticCollection[0];
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set while SelectedPontic pushes its choice into the selection, so OnSelectionChanged
        /// ignores any Changed event raised in the meantime.
        /// </summary>
        Boolean mSelectedPonticChanged = false;
        void OnSelectedPonticChanged(PonticPos selPontic)
        {
            if (mObjectSelectionChanged)
            {
                return;
            }
            mSelectedPonticChanged = true;
            object toSelect = selPontic;
            // The empty item selects the whole part instead, so something stays selected.
            if (selPontic == null)
            {
                toSelect = mPart;
            }

            SelectObject(toSelect);

            mSelectedPonticChanged = false;
        }

        public Boolean SelectedPonticActive
        {
            get
            {
                return (SelectedPontic?.PonticPos != null);
            }
        }

        public void SelectPreviousPontic()
        {
            if (PonticCollection.IsNullOrEmpty())
            {
                return;
            }
            try
            {
                // With no current item the index is 0, and the item's CollectionIndex is taken as
                // its list position: with three pontics the list holds positions 0 to 3, so
                // Previous from 0 wraps to 3 and from 2 goes to 1.
                int index = SelectedPontic != null ? SelectedPontic.CollectionIndex : 0;
                if (index <= 0)
                {
                    SelectedPontic = PonticCollection[PonticCollection.Count - 1];
                }
                else
                {
                    SelectedPontic = PonticCollection[index - 1];
                }
            }
            catch (Exception) { }
        }
        public void SelectNextPontic()
        {
            if (PonticCollection == null || PonticCollection.Count < 1)
            {
                return;
            }
            try
            {
                int index = SelectedPontic != null ? SelectedPontic.CollectionIndex : 0;
                // Next from the last position wraps to the empty item at 0; an index beyond the
                // list throws and is ignored.
                if (index >= PonticCollection.Count - 1)
                {
                    SelectedPontic = PonticCollection[0];
                }
                else
                {
                    SelectedPontic = PonticCollection[index + 1];
                }
            }
            catch (Exception) { }
        }

        IOperationInfo OnGetOperationInfo()
        {
            return this;
        }

        public List<object> FocusedObjectsInOperation
        {
            get
            {
                // The part is the only focused object, even when it is null.
                return new List<object> { GetPart() };
            }
        }

        public Matrix3d AdditionalTrafoInOperation
        {
            get
            {
                return new Matrix3d();
            }
        }
    }
}
