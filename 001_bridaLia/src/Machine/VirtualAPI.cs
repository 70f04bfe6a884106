/*
 * Records machine and tool status snapshots as XML files. A private VirtualAPI constructor reads
 * one connected machine's state, firmware, serial and tool slots from the mill connection and API.
 * CheckLogging then compares that snapshot with the stored one and has MachineWriter write it only
 * when something differs; after a Reset, the first call writes it without comparing. MachineWriter
 * builds the XML tree and saves it into a time-named folder set by SetDirectory, with a time-named
 * file inside.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Sylenix.Dental;
using System.Globalization;
using System;

namespace bridaLia.Machine
{
    /// <summary>
    /// Holds a list of Machine snapshots plus the API version. The static Instance is the stored
    /// snapshot that later ones are compared against.
    /// </summary>
    public class VirtualAPI
    {
        static VirtualAPI()
        {
        }

        /// <summary>
        /// Starts with an empty machine list and a null API version.
        /// </summary>
        public VirtualAPI()
        {
            mMachineCollection = new List<Machine>();
        }

        /// <summary>
        /// Builds a snapshot of one machine. A null millConnect leaves the list empty. A null
        /// millAPI leaves firmware and serial empty, records no tools and leaves APIVersion null.
        /// </summary>
        private VirtualAPI(MillMachineConnect millConnect, MillMachineAPI millAPI)
        {
            mMachineCollection = new List<Machine>();

            if (null != millConnect)
            {
                if (null != millAPI)
                {
                    APIVersion = millAPI.APIVersion;
                }

                Machine machine = new Machine();
                machine.Name = millConnect.MachineName;
                if (null != millAPI)
                {
                    machine.Firmware = millAPI.GetFirmwareVer(machine.Name);
                    machine.Serial = millAPI.GetSerialNumber(machine.Name);
                    APIVersion = millAPI.APIVersion;
                }

                // The process returns raw values that are cast to the enums. Without a process,
                // both state and status are unknown.
                machine.State = (null != millConnect.MachineProcess) ? (MachineState)millConnect.MachineProcess.GetMachineState() : MachineState.unknown;
                machine.Status = (null != millConnect.MachineProcess) ? (MachineStatus)millConnect.MachineProcess.GetMachineStatus() : MachineStatus.unknown;
                machine.TimePassed = millConnect.TimePassed;
                machine.TimeRemain = millConnect.TimeRemain;

                if (null != millAPI)
                {
                    // Queries tool slots 0 through 4 and skips slots with an empty name. The slot
                    // index becomes the tool's StockNumber.
                    for (int i = 0; i < 5; i++)
                    {
                        string name = millAPI.GetToolName(machine.Name, i);
                        if (!string.IsNullOrEmpty(name))
                        {
                            ulong usageTime = millAPI.GetToolReplaceTime(machine.Name, name);
                            ulong workTime = millAPI.GetToolWorkTime(machine.Name, name);
                            machine.ToolCollection.Add(new Tool(name, i, (long)usageTime, (long)workTime));
                        }
                    }
                }

                mMachineCollection.Add(machine);
            }
        }

        /// <summary>
        /// Created empty on first access. CheckLogging replaces it with each snapshot it writes
        /// after a detected change.
        /// </summary>
        public static VirtualAPI Instance
        {
            get
            {
                if (null == mVirtualAPI)
                {
                    mVirtualAPI = new VirtualAPI();
                }

                return mVirtualAPI;
            }
        }

        /// <summary>
        /// Makes the next CheckLogging call write its snapshot without comparing. The flag starts
        /// false, so that unconditional write happens only after Reset.
        /// </summary>
        public void Reset()
        {
            mFirstLogging = true;
        }

        public string APIVersion
        {
            get { return mAPIVersion; }
            set { mAPIVersion = value; }
        }

        public List<Machine> MachineCollection
        {
            get { return mMachineCollection; }
            set { mMachineCollection = value; }
        }

        /// <summary>
        /// Builds a fresh snapshot from the live connection and hands it to the comparing overload.
        /// </summary>
        public void CheckLogging(string logDir, MillMachineConnect millConnect, MillMachineAPI millAPI)
        {
            CheckLogging(logDir, new VirtualAPI(millConnect, millAPI));
        }

        /// <summary>
        /// After Reset, the first call writes and returns without storing the snapshot. Later calls
        /// compare against this instance's machine data; on any difference they write the new
        /// snapshot and make it the static Instance.
        /// </summary>
        public void CheckLogging(string logDir, VirtualAPI virtAPI)
        {
            if (mFirstLogging)
            {
                mFirstLogging = false;

                MachineWriter.WriteAPI(virtAPI, logDir);

                return;
            }

            if (CompareTo(virtAPI))
            {
                MachineWriter.WriteAPI(virtAPI, logDir);
                mVirtualAPI = virtAPI;
            }
        }

        /// <summary>
        /// Returns true when the two snapshots differ, and false only when they match. It stops at
        /// the first difference found, in this order: machine count, then for each machine its
        /// name, state, status, times and tools, compared by position. A null argument counts as
        /// different.
        /// </summary>
        private bool CompareTo(VirtualAPI api)
        {
            if (null == api)
            {
                return true;
            }

            if (null == api.MachineCollection && null != MachineCollection)
            {
                return true;
            }

            if (null != api.MachineCollection && null == MachineCollection)
            {
                return true;
            }

            if (null != api.MachineCollection && null != MachineCollection)
            {
                if (api.MachineCollection.Count != MachineCollection.Count)
                {
                    return true;
                }

                for (int i = 0; i < api.MachineCollection.Count; i++)
                {
                    Machine mach1 = api.MachineCollection[i];
                    Machine mach2 = (MachineCollection.Count > i) ? MachineCollection[i] : null;

                    if (null == mach1 && null != mach2)
                    {
                        return true;
                    }

                    if (null != mach1 && null == mach2)
                    {
                        return true;
                    }

                    if (null != mach1 && null != mach2)
                    {
                        if (mach1.Name != mach2.Name)
                        {
                            return true;
                        }

                        if (mach1.State != mach2.State)
                        {
                            return true;
                        }

                        if (mach1.Status != mach2.Status)
                        {
                            return true;
                        }

                        // Any change in elapsed or remaining time counts as a difference. So a
                        // machine whose times move between checks is written on every check.
                        if (mach1.TimePassed != mach2.TimePassed)
                        {
                            return true;
                        }

                        if (mach1.TimeRemain != mach2.TimeRemain)
                        {
                            return true;
                        }

                        if (null == mach1.ToolCollection && null != mach2.ToolCollection)
                        {
                            return true;
                        }

                        if (null != mach1.ToolCollection && null == mach2.ToolCollection)
                        {
                            return true;
                        }

                        if (null != mach1.ToolCollection && null != mach2.ToolCollection)
                        {
                            if (mach1.ToolCollection.Count != mach2.ToolCollection.Count)
                            {
                                return true;
                            }

                            // Tools are compared slot by slot in list order. The same tools in a
                            // different order count as changed.
                            for (int j = 0; j < mach1.ToolCollection.Count; j++)
                            {
                                Tool tool1 = mach1.ToolCollection[j];
                                Tool tool2 = (mach2.ToolCollection.Count > j) ? mach2.ToolCollection[j] : null;

                                if (null == tool1 && null != tool2)
                                {
                                    return true;
                                }

                                if (null != tool1 && null == tool2)
                                {
                                    return true;
                                }

                                if (null != tool1 && null != tool2)
                                {
                                    if (tool1.Name != tool2.Name)
                                    {
                                        return true;
                                    }

                                    if (tool1.StockNumber != tool2.StockNumber)
                                    {
                                        return true;
                                    }

                                    if (tool1.ReplaceTime != tool2.ReplaceTime)
                                    {
                                        return true;
                                    }

                                    if (tool1.WorkTime != tool2.WorkTime)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        private static VirtualAPI mVirtualAPI;
        private string mAPIVersion;
        private List<Machine> mMachineCollection;
        private bool mFirstLogging;
    }

    /// <summary>
    /// Every field gets a non-null default: empty strings, unknown state and status, zero spans and
    /// an empty tool list. This lets MachineWriter read them without null checks.
    /// </summary>
    public class Machine
    {
        public Machine()
        {
            mName = string.Empty;
            mSerial = string.Empty;
            mFirmware = string.Empty;
            mState = MachineState.unknown;
            mStatus = MachineStatus.unknown;
            mCurrentFileProcessed = string.Empty;
            mTimePassed = new TimeSpan();
            mTimeRemain = new TimeSpan();
            mToolCollection = new List<Tool>();
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string Serial
        {
            get { return mSerial; }
            set { mSerial = value; }
        }

        public string Firmware
        {
            get { return mFirmware; }
            set { mFirmware = value; }
        }

        public MachineState State
        {
            get { return mState; }
            set { mState = value; }
        }

        public MachineStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        public string CurrentFileProcessed
        {
            get { return mCurrentFileProcessed; }
            set { mCurrentFileProcessed = value; }
        }

        public TimeSpan TimePassed
        {
            get { return mTimePassed; }
            set { mTimePassed = value; }
        }

        public TimeSpan TimeRemain
        {
            get { return mTimeRemain; }
            set { mTimeRemain = value; }
        }

        public List<Tool> ToolCollection
        {
            get { return mToolCollection; }
            set { mToolCollection = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        private string mName;
        private string mSerial;
        private string mFirmware;
        private MachineState mState;
        private MachineStatus mStatus;
        private string mCurrentFileProcessed;
        private TimeSpan mTimePassed;
        private TimeSpan mTimeRemain;
        private List<Tool> mToolCollection;
    }

    /// <summary>
    /// One tool slot. StockNumber holds the slot index, and ReplaceTime and WorkTime are the values
    /// read from the mill API.
    /// </summary>
    public class Tool
    {
        public Tool()
        {
        }

        public Tool(string name, long stockNumber, long replaceTime, long workTime)
        {
            Name = name;
            StockNumber = stockNumber;
            ReplaceTime = replaceTime;
            WorkTime = workTime;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public long StockNumber
        {
            get { return mStockNumber; }
            set { mStockNumber = value; }
        }

        public long ReplaceTime
        {
            get { return mReplaceTime; }
            set { mReplaceTime = value; }
        }

        public long WorkTime
        {
            get { return mWorkTime; }
            set { mWorkTime = value; }
        }

        private string mName;
        private long mStockNumber;
        private long mReplaceTime;
        private long mWorkTime;
    }

    public class MachineWriter
    {
        /// <summary>
        /// Shared by all writes. It stays empty until SetDirectory runs, and while empty, files go
        /// straight into the given log directory.
        /// </summary>
        private static string mDirName = string.Empty;

        /// <summary>
        /// Writes only the hours component, not days. For example, 26 hours 30 minutes prints as
        /// 02:30:00:000.
        /// </summary>
        public const string TimeSpanFormat = @"hh\:mm\:ss\:fff";

        /// <summary>
        /// Names the subfolder after the current time of day, with colons turned into dots because
        /// Windows does not allow colons in paths. For example, 14:03:07.250 gives
        /// \machInfo_14.03.07.250. The leading backslash is there because WriteAPI appends this
        /// name by plain string concatenation.
        /// </summary>
        public static void SetDirectory()
        {
            mDirName = string.Format(@"\machInfo_{0}", DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.CurrentCulture).Replace(":", "."));
        }

        /// <summary>
        /// Builds an XML declaration and a VirtualAPI root with an APIVersion attribute, holding
        /// Machines, then Machine elements with Tools and Tool children. The file is saved under
        /// path plus the folder from SetDirectory, creating both folders if needed. A null api
        /// writes nothing.
        /// </summary>
        public static void WriteAPI(VirtualAPI api, string path)
        {
            if (null == api)
            {
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmlDoc.AppendChild(xmlDeclaration);
                XmlNode xmlApiInfo = xmlDoc.CreateElement("VirtualAPI");
                XmlAttribute attributeXml = xmlDoc.CreateAttribute("APIVersion");
                attributeXml.Value = api.APIVersion;
                xmlApiInfo.Attributes.Append(attributeXml);
                xmlDoc.AppendChild(xmlApiInfo);
                XmlNode xmlMachines = xmlDoc.CreateElement("Machines");
                foreach (Machine machine in api.MachineCollection)
                {
                    XmlNode xmlMachine = xmlDoc.CreateElement("Machine");
                    attributeXml = xmlDoc.CreateAttribute("Name");
                    attributeXml.Value = machine.Name;
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("Serial");
                    attributeXml.Value = machine.Serial;
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("Firmware");
                    attributeXml.Value = machine.Firmware;
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("State");
                    // State and status are stored as their integer values rather than enum names.
                    attributeXml.Value = ((int)machine.State).ToString();
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("Status");
                    attributeXml.Value = ((int)machine.Status).ToString();
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("CurrentFileProcessed");
                    attributeXml.Value = machine.CurrentFileProcessed;
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("TimePassed");
                    attributeXml.Value = machine.TimePassed.ToString(TimeSpanFormat, CultureInfo.CurrentCulture);
                    xmlMachine.Attributes.Append(attributeXml);
                    attributeXml = xmlDoc.CreateAttribute("TimeRemain");
                    attributeXml.Value = machine.TimeRemain.ToString(TimeSpanFormat, CultureInfo.CurrentCulture);
                    xmlMachine.Attributes.Append(attributeXml);

                    XmlNode xmlTools = xmlDoc.CreateElement("Tools");
                    foreach (Tool curTool in machine.ToolCollection)
                    {
                        XmlNode xmlTool = xmlDoc.CreateElement("Tool");
                        attributeXml = xmlDoc.CreateAttribute("Name");
                        attributeXml.Value = curTool.Name;
                        xmlTool.Attributes.Append(attributeXml);
                        attributeXml = xmlDoc.CreateAttribute("StockNumber");
                        attributeXml.Value = curTool.StockNumber.ToString();
                        xmlTool.Attributes.Append(attributeXml);
                        attributeXml = xmlDoc.CreateAttribute("ReplaceTime");
                        attributeXml.Value = curTool.ReplaceTime.ToString();
                        xmlTool.Attributes.Append(attributeXml);
                        attributeXml = xmlDoc.CreateAttribute("WorkTime");
                        attributeXml.Value = curTool.WorkTime.ToString();
                        xmlTool.Attributes.Append(attributeXml);
                        xmlTools.AppendChild(xmlTool);
                    }

                    xmlMachine.AppendChild(xmlTools);
                    xmlMachines.AppendChild(xmlMachine);
                }

                xmlApiInfo.AppendChild(xmlMachines);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path += mDirName;

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The file name uses the time to the millisecond, for example
                // machInfo_14.03.07.250.xml. Two writes within the same millisecond produce the
                // same name.
                string filename = Path.Combine(path, string.Format("machInfo_{0}.xml", DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.CurrentCulture).Replace(":", ".")));

                xmlDoc.Save(filename);
            }
            catch (Exception err)
            {
                // Any failure while building, creating folders or saving is shown to the user in a
                // message box and is not rethrown.
                InfoBox.InformationBox.Show(err.Message, "Error", InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);
            }
        }
    }
}
