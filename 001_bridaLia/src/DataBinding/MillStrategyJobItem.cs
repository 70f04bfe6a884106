/*
 * Wraps either a milling strategy job or a block of global parameters as a bindable list item. It
 * exposes a name, icons, the calculate flag and whether any parameter differs from its original
 * value. At most one source is set, depending on which constructor is used. The item subscribes to
 * its parameter object's FieldChanged event on construction and turns each field change into
 * PropertyChanged notifications. Destroy must be called to detach that subscription.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;

using fmWPFBase.Image;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

using fmHyperDent;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    public class MillStrategyJobItem : INotifyPropertyChanged, IDestroyable
    {
        private MillStrategyJob mMillJob;
        private Properties mGlobalParameters;
        private bool mOverwrite;

        /// <summary>
        /// Subscribes only when the job already has a Parameters object at construction time. A job
        /// whose parameters arrive later raises no notifications through this item.
        /// </summary>
        public MillStrategyJobItem(MillStrategyJob millJob, bool ovwr)
        {
            mMillJob = millJob;
            mGlobalParameters = null;
            mOverwrite = ovwr;
            if (MillJob != null && MillJob.Parameters != null)
                InitProperties(MillJob.Parameters);
        }

        /// <summary>
        /// Global-settings variant: with no job, IsCalculate always reads false and
        /// CanShowCalculate returns false.
        /// </summary>
        public MillStrategyJobItem(Properties properties, bool ovwr)
        {
            mMillJob = null;
            mGlobalParameters = properties;
            mOverwrite = ovwr;
            if (GlobalParameters != null)
                InitProperties(GlobalParameters);
        }

        public MillStrategyJob MillJob
        {
            get { return mMillJob; }
        }

        public Properties GlobalParameters
        {
            get { return mGlobalParameters; }
        }

        public bool Overwrite
        {
            get { return mOverwrite; }
        }

        /// <summary>
        /// A job's own name wins, and global settings show a translated label with an English
        /// fallback. With neither source set, the name is empty.
        /// </summary>
        public string Name
        {
            get
            {
                if (MillJob != null)
                    return MillJob.Name;
                else if (GlobalParameters != null)
                    return MultiLanguageUtil.TranslateStringID("TP_cat_general", "General settings");
                return string.Empty;
            }
        }

        public ImageSource Thumbnail
        {
            get 
            {
                // Global settings use a fixed settings icon, while a job's icon is looked up by
                // its template type. A job with no template gives no image.
                if (GlobalParameters != null) return ImageHandler.GetImage("settings_48");
                return MillJob != null ? (MillJob.Template != null ? ImageHandler.GetImage(MillJob.Template.Type) : null) : null; 
            }
        }

        public ImageSource ThumbnailNeg
        {
            get 
            {
                if (GlobalParameters != null) return ImageHandler.GetImage("settings_neg_48");
                return MillJob != null ? (MillJob.Template != null ? ImageHandler.GetImage(MillJob.Template.Type) : null) : null; 
            }
        }

        public bool IsGlobalParameters
        {
            get
            {
                if (GlobalParameters != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Hidden for global settings. In overwrite mode it is also hidden when the job's calculate
        /// parameter exists but does not allow overwriting. In every other case, including a
        /// missing parameter info, it is shown.
        /// </summary>
        public bool CanShowCalculate
        {
            get
            {
                if (IsGlobalParameters) return false;
                if (Overwrite)
                {
                    if (MillJob != null && MillJob.Parameters != null)
                    {
                        PropertyInfo info = MillJob.Parameters.GetInfo("calculate");
                        if (info != null && !info.IsOverwriteEnabled) return false;
                    }
                }
                return true;
            }
        }

        public bool IsCalculate
        {
            get
            {
                // Reads through the job using the item's Overwrite mode; without a job the flag
                // reads false.
                if (MillJob != null) return MillJob.GetCalculate(Overwrite, false);
                return false;
            }
            set
            {
                // The change notification is raised even when there is no job to store the value
                // in. It may be raised again through OnPropFieldChanged if the store reports the
                // field change.
                if (MillJob != null) MillJob.SetCalculate(value, Overwrite, false);
                NotifyPropertyChanged("IsCalculate");
            }
        }

        public string JobTemplateName
        {
            get { return MillJob != null ? (MillJob.Template != null ? (MillJob.Template.Name != null ? MillJob.Template.Name.GetString() : string.Empty) : string.Empty) : string.Empty; }
        }

        /// <summary>
        /// Scans every named parameter and compares the value read with the second GetValue
        /// argument false against the one read with true. It returns true at the first pair that
        /// ValuesAreEqual rejects; no parameters, or none differing, gives false.
        /// </summary>
        public bool HasChangedParameters
        {
            get
            {
                Properties parameters = null;
                if (MillJob != null)
                    parameters = MillJob.Parameters;
                else if (GlobalParameters != null)
                    parameters = GlobalParameters;
                if (parameters != null)
                {
                    string[] props = parameters.GetProperties();
                    if (props != null)
                    {
                        foreach (string prop in props)
                        {
                            if (!string.IsNullOrEmpty(prop))
                            {
                                object objCalc = parameters.GetValue(prop, false, false);
                                object objOrig = parameters.GetValue(prop, true, false);
                                if (!ValuesAreEqual(objCalc, objOrig)) return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Repeats the HasChangedParameters scan but yields the ThemeLightPrimaryBrush resource for
        /// the first differing parameter. If that resource cannot be found, the scan continues and
        /// ends with a transparent brush.
        /// </summary>
        public Brush OrigValBrush
        {
            get
            {
                Properties parameters = null;
                if (MillJob != null)
                    parameters = MillJob.Parameters;
                else if (GlobalParameters != null)
                    parameters = GlobalParameters;
                if (parameters != null)
                {
                    string[] props = parameters.GetProperties();
                    if (props != null)
                    {
                        foreach (string prop in props)
                        {
                            if (!string.IsNullOrEmpty(prop))
                            {
                                object objCalc = parameters.GetValue(prop, false, false);
                                object objOrig = parameters.GetValue(prop, true, false);
                                if (!ValuesAreEqual(objCalc, objOrig))
                                {
                                    object fg = Globals.GetInstance().GetResource("ThemeLightPrimaryBrush");
                                    if (fg != null) return fg as Brush;
                                }
                            }
                        }
                    }
                }
                return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Paired with ReleaseProperties, which must receive the same Properties instance so that
        /// the handler removal matches this subscription.
        /// </summary>
        private void InitProperties(Properties properties)
        {
            if (properties == null) return;
            
            //Subscribe to change events
            properties.FieldChanged += OnPropFieldChanged;
        }

        private void ReleaseProperties(Properties properties)
        {
            if (properties == null) return;

            properties.FieldChanged -= OnPropFieldChanged;
        }

        /// <summary>
        /// The field name is matched in lower case, so Calculate in any letter case refreshes
        /// IsCalculate. Every non-empty field name refreshes both change indicators, since any
        /// field can change whether values differ.
        /// </summary>
        private void OnPropFieldChanged(object sender, string prop)
        {
            if (string.IsNullOrEmpty(prop)) return;

            if (prop.ToLower() == "calculate") NotifyPropertyChanged("IsCalculate");
            NotifyPropertyChanged("HasChangedParameters");
            NotifyPropertyChanged("OrigValBrush");
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Doubles are compared with a tolerance of 1e-15 times the larger magnitude. For example,
        /// 100 and 100.00000000000001 differ by about 1.4e-14 against a limit of 1e-13, so they
        /// count as equal; two zeros have a limit of 0 and are equal. Values of different boxed
        /// types, such as an int and a double, fall through to Equals and compare unequal.
        /// </summary>
        protected bool ValuesAreEqual(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null) return true;
            if (obj1 == null && obj2 != null) return false;
            if (obj1 != null && obj2 == null) return false;
            if (obj1 is double && obj2 is double)
            {
                double db1 = (double)obj1;
                double db2 = (double)obj2;

                double maxDiff = Math.Max(Math.Abs(db1), Math.Abs(db2)) * 1e-15;
                return Math.Abs(db1 - db2) <= maxDiff;
            }
            return obj1.Equals(obj2);
        }

        #region Implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Implementation of IDestroyable

        /// <summary>
        /// Detaches the handler from whichever parameter source is set, reading MillJob.Parameters
        /// at the time of the call.
        /// </summary>
        public void Destroy()
        {
            if (GlobalParameters != null)
            {
                ReleaseProperties(GlobalParameters);
            }
            if (MillJob != null && MillJob.Parameters != null)
            {
                ReleaseProperties(MillJob.Parameters);
            }
        }

        #endregion
    }
}
