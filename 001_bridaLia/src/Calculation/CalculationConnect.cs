/*
 * Wraps a finished calculation so a WPF view can bind to it. The constructor copies the source
 * calculation's data and then builds the part list and the machine list, in that order. Tool-stock
 * rows are built lazily on first read of ToolCollection, and rebuilt by MachineDataChanged. Each
 * rebuild matches the selected machine's magazine entries against the calculation's tools to set
 * the used, available, desired-name and over-lifetime flags. Property changes go out through
 * PropertyChanged, and Destroy releases the machine wrappers.
 */
using System.Collections.Generic;
using Sylenix.Dental;
using System;
using System.Collections.ObjectModel;
using fmCalculationInfo;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using bridaLia.AppLogic;
using bridaLia.DataBinding;
using bridaLia.Machine;
using fmUtilities;
using fmWPFBase.Converter;
using fmWPFBase.Image;
using InfoBox;
using fmWPFBase.Interfaces;
using System.ComponentModel;
using System.Windows.Data;
using System.Text;
using System.Windows.Media;
using System.Drawing;

namespace bridaLia.Calculation
{
    /// <summary>
    /// Adds bindable collections, image sources and machine/tool matching on top of the calculation
    /// data it inherits. Most list properties are replaced as whole new collections and announced,
    /// rather than changed in place.
    /// </summary>
    public class CalculationConnect : CalculationInstance, INotifyPropertyChanged, IDestroyable
    {
        /// <summary>
        /// With a null calcInst nothing is copied and InitData is not run, so PartCollection,
        /// MachineCollection and MachineItem stay null.
        /// </summary>
        public CalculationConnect(CalculationInstance calcInst)
        {
            if (null != calcInst)
            {
                Machinetool = calcInst.Machinetool;
                Fixture = calcInst.Fixture;
                mFixtureSlots = calcInst.FixtureSlots;
                mBlanks = calcInst.Blanks;
                mParts = calcInst.Parts;
                mTools = calcInst.Tools;
                mNCSS = calcInst.NCSS;
                mToolpaths = calcInst.Toolpaths;
                mNCfiles = calcInst.NCfiles;
                mStatistics = calcInst.Statistics;
                StatSummary = calcInst.StatSummary;
                ProjectImages = calcInst.ProjectImages;
                // The raw timestamp is wrapped in a DateTimeCompare, which is exposed through
                // TimeStampCompare.
                mTimeStamp = new DateTimeCompare(calcInst.TimeStamp);
                DateDirectory = calcInst.DateDirectory;
                NCOutput = calcInst.NCOutput;
                // This goes through the notifying setter. It raises PropertyChanged here, but no
                // handler can be attached yet during construction.
                JobCount = calcInst.JobCount;
                InfoFilePath = calcInst.InfoFilePath;

                // Runs only after every field above is set, because GetParts reads Parts and
                // Blanks and GetMachines reads Machinetool.
                InitData();
            }
        }

        /// <summary>
        /// Parts are built before machines. Neither step depends on the other's result.
        /// </summary>
        private void InitData()
        {
            GetParts();
            GetMachines();
        }

        /// <summary>
        /// Built lazily and cached. The first non-null entry of ProjectImages is used, but only if
        /// it is a Bitmap. If it is some other Image type, the cast gives null, nothing is cached,
        /// and the work is retried on the next read.
        /// </summary>
        public ImageSource ProjectSketchSrc
        {
            get
            {
                if (null == mProjectSketchSrc)
                {
                    Bitmap bmp = null;
                    foreach (Image image in ProjectImages.Values)
                    {
                        if (null != image)
                        {
                            bmp = image as Bitmap;
                            break;
                        }
                    }

                    if (null != bmp)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Re-encodes the GDI+ bitmap as PNG in memory so WPF can decode it
                            // into a BitmapImage.
                            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Position = 0;
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            // Decodes at the bitmap's own height. For example, a 600-pixel-high
                            // sketch stays 600 pixels high.
                            bi.DecodePixelHeight = bmp.Height;
                            bi.StreamSource = ms;
                            // OnLoad reads the whole stream during EndInit, so the stream can be
                            // disposed when the using block ends. Freeze makes the image read-only
                            // and usable from other threads.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.EndInit();
                            bi.Freeze();

                            mProjectSketchSrc = bi;
                        }
                    }
                }

                return mProjectSketchSrc;
            }
        }

        /// <summary>
        /// Not cached, so every read reruns the lookup. It tries, in order: a machine-specific
        /// image in the fixtures path's toolStockImages folder, then tStock_default from that same
        /// folder, then the built-in tStock_default resource. The built-in resource is also used
        /// when the setting is missing or empty, or when the folder does not exist.
        /// </summary>
        public ImageSource ToolStockSrc
        {
            get
            {
                string path = string.Empty;
                AppGlobals ag = AppGlobals.Instance();

                if (null != ag)
                {
                    path = (string)ag.GetValue("fixturespath");
                }

                if (string.IsNullOrEmpty(path))
                {
                    return fmWPFBase.Converter.ImageConverter.ConvertImage("tStock_default");
                }

                string imageDir = PathUtil.GetCombinedPath(path, @"toolStockImages\");
                if (!Directory.Exists(imageDir))
                {
                    return fmWPFBase.Converter.ImageConverter.ConvertImage("tStock_default");
                }

                string imageName;
                ImageSource imgSrc;

                if (null != Machinetool)
                {
                    // For example, a machine named M5 looks for an image named tStock_M5 in that
                    // folder.
                    imageName = string.Format("tStock_{0}", Machinetool.Name);
                    imgSrc = ImageHandler.GetImageFromAbsPath(imageDir, imageName);

                    if (null != imgSrc)
                    {
                        return imgSrc;
                    }
                }

                imageName = "tStock_default";
                imgSrc = ImageHandler.GetImageFromAbsPath(imageDir, imageName);

                if (null != imgSrc)
                {
                    return imgSrc;
                }

                return fmWPFBase.Converter.ImageConverter.ConvertImage("tStock_default");
            }
        }

        public DateTimeCompare TimeStampCompare
        {
            get { return mTimeStamp; }
        }

        /// <summary>
        /// Adds the rapid (G0) and feed (G1) times of every toolpath whose ToolIndex equals the
        /// tool's Index. For example, toolpaths of 1:00+2:00 and 0:30+0:30 give 4:00. It returns a
        /// zero span for a null tool, a null toolpath list or no match.
        /// </summary>
        public TimeSpan GetToolCalcRuntime(ToolCalcInfo tCalc)
        {
            if (null == tCalc || null == Toolpaths)
            {
                return new TimeSpan();
            }

            var tmpTime = new TimeSpan();
            foreach (ToolpathCalcInfo curToolpath in Toolpaths)
            {
                if (null != curToolpath && curToolpath.ToolIndex == tCalc.Index)
                {
                    tmpTime = tmpTime.Add(curToolpath.G0Time);
                    tmpTime = tmpTime.Add(curToolpath.G1Time);
                }
            }

            return tmpTime;
        }

        /// <summary>
        /// Joins the non-null blanks' names with "; ", for example "A; B", and gives an empty
        /// string when there are none. The separator depends on the builder's length, so a first
        /// blank with an empty name adds no separator before the next name.
        /// </summary>
        public string BlankNames
        {
            get
            {
                StringBuilder tmpNames = new StringBuilder();
                if (null != Blanks)
                {
                    foreach (BlankCalcInfo curBlank in Blanks)
                    {
                        if (null != curBlank)
                        {
                            if (tmpNames.Length > 0)
                            {
                                tmpNames.Append("; ");
                            }

                            tmpNames.Append(curBlank.Name);
                        }
                    }
                }

                return tmpNames.ToString();
            }
        }

        public int JobCount
        {
            get
            {
                return mJobCount;
            }
            set
            {
                mJobCount = value;

                NotifyPropertyChanged("JobCount");
            }
        }

        /// <summary>
        /// Pairs each non-null part with the first blank whose Index equals the part's BlankIndex.
        /// The blank is null when nothing matches or Blanks is null. Null parts are dropped, and
        /// this wrapper is passed into each pair.
        /// </summary>
        private void GetParts()
        {
            List<PartBlankCalcInfo> partBlankCollection = new List<PartBlankCalcInfo>();
            if (null != Parts)
            {
                foreach (PartCalcInfo curPart in Parts)
                {
                    if (null != curPart)
                    {
                        BlankCalcInfo curBlank = null;

                        if (null != Blanks)
                        {
                            foreach (BlankCalcInfo tmpBlank in Blanks)
                            {
                                if (null != tmpBlank && curPart.BlankIndex == tmpBlank.Index)
                                {
                                    curBlank = tmpBlank;
                                    break;
                                }
                            }
                        }

                        partBlankCollection.Add(new PartBlankCalcInfo(curPart, curBlank, this));
                    }
                }
            }

            // Assigned through the setter so the view is notified and the blank-name grouping is
            // attached.
            PartCollection = new ObservableCollection<PartBlankCalcInfo>(partBlankCollection);
        }

        public ObservableCollection<PartBlankCalcInfo> PartCollection
        {
            get { return mPartCollection; }
            set 
            {
                if (mPartCollection != value)
                {
                    mPartCollection = value;

                    NotifyPropertyChanged("PartCollection");

                    // Runs only when a different collection is assigned. It groups the
                    // collection's default view by each item's Blank.Name, so parts on the same
                    // blank appear together.
                    CollectionViewSource.GetDefaultView(PartCollection).GroupDescriptions.Add(new PropertyGroupDescription("Blank.Name")); 
                }
            }
        }

        /// <summary>
        /// Clears the current list first. It then loads the list of all machine tools once, caching
        /// it in mAllMachines for later calls. Every entry whose Name equals the calculation's
        /// machine name is wrapped together with the shared machine API, and the first wrapper
        /// becomes MachineItem. With a null Machinetool the old list is only cleared and
        /// MachineItem keeps its value.
        /// </summary>
        public void GetMachines()
        {
            if (null != MachineCollection)
            {
                MachineCollection.Clear();
            }

            if (null != Machinetool)
            {
                List<MachineToolCalcInfo> machines = new List<MachineToolCalcInfo>();

                if (null == mAllMachines)
                {
                    Machinetool[] machinetools = MachinetoolSet.GetMachinetools();
                    mAllMachines = (null != machinetools) ? new List<Machinetool>(machinetools) : new List<Machinetool>();
                }

                // The API is null when no CalculationHandler instance exists. The wrappers are
                // still created and receive the null.
                MillMachineAPI machineAPI = (null != CalculationHandler.Instance) ? CalculationHandler.Instance.MachineAPI : null;

                foreach (Machinetool curMTool in mAllMachines)
                {
                    if (null != curMTool && curMTool.Name == Machinetool.Name)
                    {
                        machines.Add(new MachineToolCalcInfo(Machinetool, curMTool, machineAPI));
                    }
                }

                MachineCollection = new ObservableCollection<MachineToolCalcInfo>(machines);

                if (MachineCollection.Count > 0)
                {
                    MachineItem = MachineCollection[0];
                }
            }
           
        }

        public ObservableCollection<MachineToolCalcInfo> MachineCollection
        {
            get { return mMachineCollection; }
            set 
            {
                if (mMachineCollection != value)
                {
                    mMachineCollection = value;

                    NotifyPropertyChanged("MachineCollection");
                }
            }
        }

        public MachineToolCalcInfo MachineItem
        {
            get { return mMachineItem; }
            set 
            {
                if (mMachineItem != value)
                {
                    mMachineItem = value;

                    NotifyPropertyChanged("MachineItem"); 
                }
            }
        }

        /// <summary>
        /// The first read triggers GetTools. Later reads return the stored list until
        /// MachineDataChanged or another GetTools call rebuilds it.
        /// </summary>
        public ObservableCollection<MagazineEntryItem> ToolCollection
        {
            get 
            {
                if (null == mToolCollection)
                {
                    GetTools(); 
                }

                return mToolCollection; 
            }
        }

        /// <summary>
        /// Rebuilds the tool list from the selected machine's current stock and raises the
        /// ToolCollection change.
        /// </summary>
        public void MachineDataChanged()
        {
            GetTools();
        }

        /// <summary>
        /// Turns the selected machine's magazine into display rows. Each row starts as available,
        /// then is checked against the calculation's tools by ID. Matched rows get name checks, the
        /// calculation's tool type and a lifetime check. Unmatched rows are marked unused. The
        /// result always replaces mToolCollection, even when it is empty.
        /// </summary>
        private void GetTools()
        {
            List<MagazineEntryItem> magazineEntryCollection = new List<MagazineEntryItem>();

            if (null != MachineItem)
            {
                // Asked to refresh before ToolStock is read below, so the rows reflect the current
                // magazine.
                MachineItem.TriggerToolStockChanged();
            }

            List<MagazineEntryItem> tStock = (null != MachineItem) ? MachineItem.ToolStock : null;
       
            
            List<ToolCalcInfo> tools = Tools;


            if (null != tStock)
            {
                foreach (MagazineEntry curTool in tStock)
                {
                    if (null != curTool)
                    {
                        // Each row is a new wrapper around the stock entry, so the flags set below
                        // go on the wrapper.
                        MagazineEntryItem tool = new MagazineEntryItem(curTool);
                        tool.IsAvailable = true;
                        magazineEntryCollection.Add(tool);
                    }
                }
            }

            // request from tool stock
            MillMachineProcess mProcess = (null != MachineItem && null != MachineItem.MachineConnect) ? MachineItem.MachineConnect.MachineProcess : null;
            // Both lifetime queries run before the rows are evaluated. Their results are not read
            // in this method.
            if (null != mProcess)
            {
                mProcess.GetToolOverLifeTimes();
                mProcess.GetToolNearLifeTimes();
            }

            if (null != magazineEntryCollection && magazineEntryCollection.Count > 0)
            {
                try
                {
                    for (int i = 0; i < magazineEntryCollection.Count; i++)
                    {
                        MagazineEntryItem curToolStock = magazineEntryCollection[i];
                        if (null != curToolStock)
                        {
                            // find matching tools

                            ToolCalcInfo toolCalc = null;
                            if (null != tools)
                            {
                                foreach (ToolCalcInfo tool in tools)
                                {
                                    if (null != tool)
                                    {
                                        // A calculation tool matches when its ID equals the stock
                                        // entry's Position or its Id. The first match in list
                                        // order wins.
                                        if ((tool.ID == curToolStock.Position) || (tool.ID == curToolStock.Id))
                                        {
                                            toolCalc = tool;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (null == toolCalc)
                            {
                                curToolStock.IsUsed = false;
                            }
                            else
                            {
                                curToolStock.IsUsed = true;

                                bool isAvailable = true;

                                int type = toolCalc.Type;
                                string desiredName = string.Empty;

                                // Stock name set but calculation name empty: the row becomes
                                // unavailable, with an empty desired name.
                                if (!string.IsNullOrEmpty(curToolStock.Name) && string.IsNullOrEmpty(toolCalc.Name))
                                {
                                    isAvailable = false;
                                    desiredName = toolCalc.Name;
                                }

                                // Calculation name set but stock name empty: for example, tool
                                // "Bur1" with an unnamed slot is unavailable, with desired name
                                // "Bur1".
                                if (!string.IsNullOrEmpty(toolCalc.Name) && string.IsNullOrEmpty(curToolStock.Name))
                                {
                                    isAvailable = false;
                                    desiredName = toolCalc.Name;
                                }

                                // When both names are set, the row stays available only if the
                                // calculation name contains the stock name. For example, "Bur1.0"
                                // contains "Bur1" so the row stays available, but against "Bur2"
                                // the row becomes unavailable with desired name "Bur1.0". Two
                                // empty names stay available.
                                if (isAvailable && !string.IsNullOrEmpty(toolCalc.Name) && !toolCalc.Name.Contains(curToolStock.Name))
                                {
                                    isAvailable = false;
                                    desiredName = toolCalc.Name;
                                }

                                // The entry's own type is saved as APIType before Type is
                                // overwritten with the calculation tool's type, so both values
                                // stay on the row.
                                int apiType = curToolStock.Type;
                                curToolStock.IsAvailable = isAvailable;
                                curToolStock.DesiredName = desiredName;
                                curToolStock.Type = type;
                                curToolStock.APIType = apiType;

                                if (curToolStock.IsUsed)
                                {
                                    bool overLifetime = false;

                                    if (null != MachineItem)
                                    {
                                        // A tool counts as over lifetime only when its work time
                                        // is strictly greater than its replace time. For example,
                                        // 100 against 100 is not over.
                                        uint replaceTime = MachineItem.GetToolReplaceTime(curToolStock.Name);
                                        overLifetime = (MachineItem.GetToolWorkTime(curToolStock.Name) > replaceTime);
                                    }
                                    else
                                    {
                                        overLifetime = false;
                                    }
                    
                                    curToolStock.IsOverLifetime = overLifetime;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore catch if we have internal changes in Collection
                }
            }

            mToolCollection = new ObservableCollection<MagazineEntryItem>(magazineEntryCollection);

            // Raised even when the list is built during the ToolCollection getter.
            NotifyPropertyChanged("ToolCollection");
        }

        /// <summary>
        /// Clears the selection (which notifies) and then destroys each machine wrapper. The
        /// MachineCollection itself keeps its items.
        /// </summary>
        public void Destroy()
        {
            if (null != MachineItem)
            {
                MachineItem = null;
            }

            if (null != MachineCollection)
            {
                foreach (MachineToolCalcInfo curMachine in MachineCollection)
                {
                    if (null != curMachine)
                    {
                        curMachine.Destroy();
                    }
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ImageSource mProjectSketchSrc = null;
        private DateTimeCompare mTimeStamp = null;
        private int mJobCount = 0;
        private ObservableCollection<PartBlankCalcInfo> mPartCollection;
        /// <summary>
        /// Filled on the first GetMachines call that has a machine tool, and reused on later calls.
        /// </summary>
        private List<Machinetool> mAllMachines = null;
        private ObservableCollection<MachineToolCalcInfo> mMachineCollection;
        private MachineToolCalcInfo mMachineItem = null;
        /// <summary>
        /// Null until ToolCollection is first read. A null value makes the getter build it.
        /// </summary>
        private ObservableCollection<MagazineEntryItem> mToolCollection = null;
    }
}
