using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using fmCalculationInfo;
using Sylenix.Utils;
using Sylenix.Dental;
using fmWPFBase.Converter;
using fmHyperDent.AppLogic;
using fmWPFBase.Utilities;
using bridaLia.DataBinding;

namespace bridaLia.Calculation
{
    /// <summary>
    /// Same as ToolCalcInfo, but with additional properties for toolwear information
    /// </summary>
    public class ToolwearCalcInfo : CalcInfo, INotifyPropertyChanged
    {
        private uint mToolwearReplace = 0;
        private uint mToolwearWork = 0;
        internal static System.Windows.Media.Brush ValidSpanColor;
        internal static System.Windows.Media.Brush InvalidSpanColor;
        internal static System.Windows.Media.Brush NoInfoColor;
        internal static System.Windows.Media.Brush ForeSpanColor;
    
        /// <summary>
        /// Basic ToolCalcInfo with Extra Information of Toolwear
        /// </summary>
        public ToolCalcInfo Tool 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Additional toolwear information of the MachineTool required
        /// </summary>
        public MachineToolCalcInfo MachineInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Time a tool is needed to flight the Calculation, based upon the internal basic ToolpathCalculation
        /// </summary>
        public TimeSpan ToolPathRuntime
        {
            get;
            private set;
        }

        /// <summary>
        /// tCalc is dereferenced for the base name, so a null tool throws here. After construction
        /// Tool may still be set to null, which the getters below allow for.
        /// </summary>
        public ToolwearCalcInfo(ToolCalcInfo tCalc, MachineToolCalcInfo machineInfo, TimeSpan toolPathRuntime)
            : base(tCalc.Name, string.Empty)
        {
            this.Tool = tCalc;
            this.MachineInfo = machineInfo;
            // The runtime has a private setter, so it stays fixed at the value given on
            // construction.
            this.ToolPathRuntime = toolPathRuntime;
        }

        /// <summary>
        /// Number of the Tool taken from the basic ToolCalcInfo
        /// </summary>
        public int Number
        {
            get
            {
                if (this.Tool != null)
                {
                    return this.Tool.ID;
                }
                // -1 marks "no tool" because real IDs come from ToolCalcInfo.ID.
                return -1; 
            }
        }

        /// <summary>
        /// Provides an image fitting the specified type
        /// </summary>
        public System.Windows.Media.ImageSource ImageSrc
        {
            get
            {
                if (this.Tool != null)
                {
                    return ImageConverter.ConvertImage(ImageOperations.GetToolIconFileName(this.Tool.Type));
                }

                return null;
            }
        }

        private bool mIsAvailable = true;
        /// <summary>
        /// Whether currently an MachineTool with the required type is stored on the magazine
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return mIsAvailable;
            }
            set
            {
                mIsAvailable = value;
                NotifyPropertyChanged("IsAvailable");
            }
        }

        /// <summary>
        /// Toolwear time after which the tool needs to be replaced
        /// </summary>
        public uint ToolwearReplace
        {
            get
            {
                return this.mToolwearReplace;
            }
            set
            {
                this.mToolwearReplace = value;
                NotifyPropertyChanged("ToolwearReplace");
                NotifyPropertyChanged("ToolwearReplaceToString");
                NotifyPropertyChanged("SpanColor");
            }
        }

        /// <summary>
        /// Already consumed work time of the tool
        /// </summary>
        public uint ToolwearWork
        {
            get
            {
                return this.mToolwearWork;
            }
            set
            {
                this.mToolwearWork = value;
                NotifyPropertyChanged("ToolwearWork");
                NotifyPropertyChanged("ToolwearWorkToString");
                NotifyPropertyChanged("SpanColor");
            }
        }

        /// <summary>
        /// String of the required toolwear time after which the tool needs to be replaced (in minutes)
        /// </summary>
        public string ToolwearReplaceToString
        {
            get
            {
                if (this.ToolwearReplace == 0)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                LocString toolWearRequiredFormat = new LocString("Form_MachConnect_ToolwearMinutes", "[m] min");
                toolWearRequiredFormat.InsertParameter("m", this.ToolwearReplace.ToString());
                return toolWearRequiredFormat.GetString();
            }
        }

        /// <summary>
        /// String of the required toolwear time the tool will have worked already after the magazine (in minutes)
        /// </summary>
        public string ToolwearWorkToString
        {
            get
            {
                if (this.ToolwearWork == 0)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                LocString toolWearRequiredFormat = new LocString("Form_MachConnect_ToolwearMinutes", "[m] min");
                toolWearRequiredFormat.InsertParameter("m", this.ToolwearWork.ToString());
                return toolWearRequiredFormat.GetString();
            }
        }

        /// <summary>
        /// Color indicating display color of the current toolwear, dependent of tool type validity
        /// </summary>
        public System.Windows.Media.Brush SpanColor
        {
            get
            {
                // A replace time of 0 means no wear information, so the span is grey whatever the
                // work time.
                if (ToolwearReplace > 0)
                {
                    // The cast to long keeps the subtraction from wrapping. With replace 30 and
                    // work 45, uint arithmetic would give a huge positive number, but long gives
                    // -15, which is red. Replace 60 with work 60 gives 0, also red. Work 59 gives
                    // 1, which is green.
                    if (((long)ToolwearReplace - ToolwearWork) <= 0)
                    {
                        //Color Invalid(Red);

                        if (InvalidSpanColor == null)
                        {
                            InvalidSpanColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 0, 0));
                        }
                        return InvalidSpanColor;

                    }
                    else
                    {
                        //Color Valid;

                        if (ValidSpanColor == null)
                        {
                            ValidSpanColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 165, 0));
                        }
                        return ValidSpanColor;
                    }
                }
                else
                {
                    //Color No Tool/No Information;

                    if (NoInfoColor == null)
                    {
                        NoInfoColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 165, 165));
                    }
                    return NoInfoColor;
                }
            }
        }

        public System.Windows.Media.Brush SpanColorForeground
        {
            get
            {
                
                    // The foreground is always the same light brush, because all three span
                    // colours are dark enough to carry it.
                    if (ForeSpanColor == null)
                    {
                        ForeSpanColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 245, 245));
                    }
                    return ForeSpanColor;
            }
        }

		private void NotifyPropertyChanged(string propertyName)
		{			
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
    
    }
}
