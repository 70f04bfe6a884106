/*
 * Holds the rotation angle of the blank for the current selection and writes it back as one
 * undoable step. On first load it reads the step size from application settings, using 1 when
 * settings are absent. It then subscribes to selection changes and reads the current blank's Z
 * rotation into Angle, and each later selection change repeats that read. Apply writes Angle to
 * the blank inside an undo transaction. OnClosing saves the step size as a whole number and
 * unsubscribes.
 */
using System;
using System.ComponentModel;
using Sylenix.AppBase;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// VM for rotate blank control
    /// </summary>
    public class RotateBlankViewModel : INotifyPropertyChanged
    {
        protected CommandContext mCc = null;            // HyperDent Command Context
        private bool mIsBlankAvailable = false;
        /// <summary>
        /// These are initial values until OnLoadedFirst reads the saved step size and
        /// CheckForBlankAvailable reads the blank's angle.
        /// </summary>
        private decimal mStepSize = 1.0m;
        private decimal mAngle = 1.0m;

        // Invoked from UI Control.
        public RotateBlankViewModel()
        {
            this.mCc = Globals.GetInstance().GetCommandContext();
        }

        public void OnLoadedFirst()
        {            
            AppGlobals appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;

            // The stored setting is cast to int, so the step size loaded here is always a whole
            // number of degrees.
            int stepSizeInDegree = appSettings != null ? (int)appSettings.GetValue("blankRotationStepSize") : 1;
            StepSize = stepSizeInDegree;

            // The subscription is made only here and is undone in OnClosing; without a command
            // context or selection, the angle is read once and never refreshed.
            if ((this.mCc != null) && (this.mCc.Selection != null))
            {
                this.mCc.Selection.Changed += OnSelectionChanged;
            }
            CheckForBlankAvailable();
        }

        public void OnLoaded()
        { }

        public void OnUnloaded()
        { }

        public void OnClosing()
        {

            AppGlobals appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;

            // The cast truncates a fractional step, so a step size of 2.5 is saved as 2.
            appSettings?.SetValue("blankRotationStepSize", (int)StepSize);

            if (this.mCc?.Selection != null)
            {
                this.mCc.Selection.Changed -= OnSelectionChanged;
            }
        }
        public void OnRelease()
        {
        }

        public decimal StepSize
        {
            get { return mStepSize; }
            set
            {
                // Equal values raise no PropertyChanged, so re-reading an unchanged angle after a
                // selection change leaves bindings untouched.
                if (mStepSize != value)
                {
                    mStepSize = value;
                    this.NotifyPropertyChanged("StepSize");
                }
            }

        }

        public decimal Angle
        {
            get { return mAngle; }
            set
            {
                if (mAngle != value)
                {
                    mAngle = value;
                    this.NotifyPropertyChanged("Angle");
                }
            }

        }
        

        public bool IsBlankAvailable
        {
            get
            {
                return mIsBlankAvailable;
            }
            set
            {
                if (mIsBlankAvailable != value)
                {
                    mIsBlankAvailable = value;
                    this.NotifyPropertyChanged("IsBlankAvailable");
                }
            }
        }

        private void OnSelectionChanged(object pSender)
        {
            this.CheckForBlankAvailable();
        }

        private void CheckForBlankAvailable()
        {
            if (mCc == null)
                return;
                      
            // Both properties come from this one lookup: with no blank model or no blank,
            // IsBlankAvailable becomes false and Angle falls back to 0.
            BlankModel blankModel = this.mCc.GetBlankModelFromContext(true);            
            this.IsBlankAvailable = (blankModel?.GetBlank()) != null;
            // The double rotation is converted to decimal for binding; Apply converts it back to
            // double.
            this.Angle = blankModel?.GetBlank() != null  ? (decimal) blankModel.GetBlankZRotation() : 0;
        }


        //****************************************************************************
        // Apply
        //****************************************************************************
        public void Apply()
        {
            DomainModel domainModel = this.mCc?.Model;
            if (domainModel != null)
            {                
                // Uses the same lookup as CheckForBlankAvailable, so the blank that is rotated is
                // the one whose angle is shown; with no blank model, no transaction is opened.
                var blankModel = mCc.GetBlankModelFromContext(true);                
                if (blankModel != null)
                {
                    var undoManager = domainModel.GetUndoManager();
                    // The rotation change sits between start and commit so that it forms a single
                    // undoable step.
                    undoManager.StartTransaction();

                    blankModel.SetBlankZRotation((double)this.Angle);

                    undoManager.CommitTransaction();
                }
            }
        }

        #region OKClose event
        public delegate void OKCloseHandler(object sender);
        public event OKCloseHandler OKClose;
        /// <summary>
        /// Only raises OKClose for its listeners and does not call Apply; with no subscriber the
        /// click has no effect.
        /// </summary>
        public void OnOK()
        {
            if (this.OKClose != null)
            {
                this.OKClose(this);
            }
        }
        #endregion OKClose event


        private void NotifyPropertyChanged(String propertyName)
        {
            // Checked for null because invoking an event that has no subscribers would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
