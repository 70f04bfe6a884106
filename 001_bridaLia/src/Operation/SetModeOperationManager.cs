using System;
using System.Collections.Generic;
using Sylenix.Utils;
using System.Windows;
using Sylenix.Dental;
using fmWPFBase.Utilities;

namespace bridaLia.Operation
{
    /// <summary>
    /// Manager-Class responsible for managing an operation. Defined in normal operation view at the right within the MainWindow,
    /// the operation start widget is responsible for allowing inserting forms within the right part of the mainWindow
    /// </summary>
    public class SetModeOperationManager
    {
        private static SetModeOperationManager mInstance;
        /// <summary>
        /// The instance is created lazily on first access, and the constructor is private so this
        /// is the only instance.
        /// </summary>
        public static SetModeOperationManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SetModeOperationManager();
                }
                return mInstance;
            }
        }


        /// <summary>
        /// LifoSet containing currently visible stack of operations
        /// </summary>
        public Stack<FrameworkElement> mElementStack;
        
        /// <summary>
        /// Set associating each DataContext defined as LocString with parent FrameworkElement
        /// </summary>
        public Dictionary<FrameworkElement, LocString> mLabelMap;

        /// <summary>
        /// Set associating each DataContext defined as Image with parent FrameworkElement
        /// </summary>
        public Dictionary<FrameworkElement, string> mImageNameMap;

        /// <summary>
        /// Each insert pushes one cached selection and each remove pops one, so the two stacks move
        /// in step. The initial capacity of 2 is only a size hint.
        /// </summary>
        private Stack<object[]> mFormerSelection = new Stack<object[]>(2);

        private SetModeOperationManager()
        {
            this.mElementStack = new Stack<FrameworkElement>();
            this.mLabelMap = new Dictionary<FrameworkElement, LocString>();
            this.mImageNameMap = new Dictionary<FrameworkElement, string>();
        }

        public delegate void InsertControlHandler(FrameworkElement elementToInsert, LocString label, string imageName);

        public event InsertControlHandler InsertControl;

        public void InsertSetModeControl(FrameworkElement elementToInsert, LocString label, string imageName)
        {
            if (elementToInsert == null)
            {
                return;
            }

            try
            {
                // The selection is cached before the push, so the matching remove can restore what
                // was selected before this panel opened.
                this.CacheCurrentSelection();
                this.mElementStack.Push(elementToInsert);
                // The same element can be inserted again, for example when it is re-shown after a
                // removal above it. The key check prevents Dictionary.Add from throwing on a
                // duplicate key.
                if (!this.mLabelMap.ContainsKey(elementToInsert))
                {
                    this.mLabelMap.Add(elementToInsert, label);
                }
                if (!this.mImageNameMap.ContainsKey(elementToInsert))
                {
                    this.mImageNameMap.Add(elementToInsert, imageName);
                }

                if (this.InsertControl != null)
                {
                    this.InsertControl(elementToInsert, label, imageName);
                }
            }
            catch (Exception ex)
            {
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message,
                                                            MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                            InfoBox.InformationBoxButtons.OK, 
                                                            InfoBox.InformationBoxIcon.Error);
            }
        }

        public delegate void RemoveControlHandler(FrameworkElement elementToRemove, bool isParentOperation);

        public event RemoveControlHandler RemoveControl;
        /// <summary>
        /// Instructs the manager to remove the desired elementToRemove, implies that any element above it within the 
        /// operations stack will be removed as well (element beyond elementToRemove will be removed) if the
        /// element to remove is not currently visible. If the element is currently visible, no such implication will
        /// be attended and only the current element will be removed.
        /// So RemoveSelectedOperation(WorkOffsetForm) will still remove the calling element itself (WorkOffsetForm),
        /// but not any kind of parent operation.
        /// </summary>
        /// <param name="elementToRemove"></param>
        public void RemoveSetModeControl(FrameworkElement elementToRemove)
        {
            if (elementToRemove == null)
            {
                return;
            }

            try
            {
                FrameworkElement thatElement = null;

                //Ensure none of the elements above the requested element is left out
                //eg: Requesting the removal of ContourFormEx should usually
                //also remove any type of parentForm, but if the ContourType is already visible, it is to be kept
                do
                {
                    //Remove the Topmost Element, but check the same is True for the mapsets
                    thatElement = this.mElementStack.Pop();
                    // Every element popped on the way down loses its label and image entries,
                    // including elementToRemove itself.
                    if (thatElement != null)
                    {
                        this.mLabelMap.Remove(thatElement);
                        this.mImageNameMap.Remove(thatElement);
                    }

                    // Reference comparison. The loop stops at the requested element, so every
                    // element above it is discarded too. If elementToRemove is not on the stack,
                    // Pop eventually throws on the empty stack and the catch below shows the
                    // message.
                    if (thatElement == elementToRemove)
                    {
                        //We have reached the element to remove
                        break;
                    }
                }
                while (true);
                
                // lastElement is passed to handlers so they know no parent panel remains to be
                // shown.
                bool lastElement = (this.mElementStack.Count == 0);
                LocString lastLabel = null;
                string lastName = string.Empty;
                if (!lastElement)
                {
                    // The element below is popped without touching the maps, so its label and
                    // image can still be looked up and handed to InsertSetModeControl, which
                    // pushes it back.
                    thatElement = this.mElementStack.Pop(); ;
                }
                else
                {
                    thatElement = null;
                }

                if (this.RemoveControl != null)
                {
                    this.RemoveControl(elementToRemove, lastElement);
                }

                if (thatElement != null)
                {
                    this.mLabelMap.TryGetValue(thatElement, out lastLabel);
                    this.mImageNameMap.TryGetValue(thatElement, out lastName);
                    // Re-inserting also caches the current selection. That entry is dropped, so
                    // ResetToFormerSelection below restores the selection cached for the removed panel.
                    InsertSetModeControl(thatElement, lastLabel, lastName);
                    this.mFormerSelection.Pop();
                }

                ResetToFormerSelection();
            }
            catch (Exception ex)
            {
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message,
                                            MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                            InfoBox.InformationBoxButtons.OK,
                                            InfoBox.InformationBoxIcon.Error);
            }
        }


        private void CacheCurrentSelection()
        {
            object[] selectedObjects = Globals.GetInstance()?.ObjectSelection?.GetObjects();
            this.mFormerSelection.Push(selectedObjects);
        }

        private void ResetToFormerSelection()
        {
            // With nothing cached, the selection is only cleared.
            object[] newSelection = (this.mFormerSelection.Count > 0) ? this.mFormerSelection.Pop() : null;


            ObjectSelection thatSelection = Globals.GetInstance()?.ObjectSelection;
            if (thatSelection != null)
            {
                bool oldDisabledChanges = false;
                bool oldChangedEvent = true;
                try
                {
                    oldDisabledChanges = thatSelection.DisableChanges;
                    oldChangedEvent = thatSelection.EnableSelectionChangedEvent;

                    // Changes are allowed and change events are silenced while the selection is
                    // rebuilt, so listeners are not notified for each Add.
                    thatSelection.DisableChanges = false;
                    thatSelection.EnableSelectionChangedEvent = false;

                    thatSelection.Clear();
                    if(newSelection != null)
                    {
                        foreach(object obj in newSelection)
                        {
                            if (obj != null)
                            {
                                DomainObject domObj = obj as DomainObject;
                                // Only live DomainObjects are restored. Deleted ones and objects
                                // of any other type are dropped from the selection.
                                if (domObj != null && !domObj.IsObjDeleted)
                                {
                                    thatSelection.Add(obj);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The finally block restores both flags even if Clear or Add throws.
                    thatSelection.EnableSelectionChangedEvent = true;
                    thatSelection.DisableChanges = oldDisabledChanges;
                    thatSelection.EnableSelectionChangedEvent = oldChangedEvent;
                }
            }

        }
    }
}
