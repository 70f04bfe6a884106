/*
 * Wraps a machine tool's calculation info together with a live MillMachineConnect, so a WPF view
 * can bind to the machine's identity, state, progress and tool magazine. Nearly every member
 * forwards to MachineConnect.MachineProcess. When either the connection or its process is missing,
 * it falls back to an empty string, zero or false. The tool stock is built once from the process
 * and cached until TriggerToolStockChanged drops the cache and raises PropertyChanged, so bound
 * views read it again. Destroy disposes the connection and clears it, after which the forwarding
 * members return their fallbacks.
 */
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using fmCalculationInfo;
using bridaLia.AppLogic;
using bridaLia.Calculation;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
    public class MachineToolCalcInfo : CalcInfo, System.ComponentModel.INotifyPropertyChanged, IDestroyable
    {
        /// <summary>
        /// Owned by this object: created in the constructor and disposed in Destroy.
        /// </summary>
        private MillMachineConnect mMachineConnect;
        public MachinetoolCalcInfo MachineInfo { get; set; }
        public Machinetool Machine { get; set; }
        public MillMachineConnect MachineConnect => mMachineConnect;
        private ProcessFileWatcher mProcessFileWatcher;
        public ProcessFileWatcher ProcessFileWatcher
        {
            get
            {
                return mProcessFileWatcher;
            }
        }

        /// <summary>
        /// The base CalcInfo receives the calc's name with an empty second argument, and the
        /// connection is opened under that same name through the given machine API.
        /// </summary>
        public MachineToolCalcInfo(MachinetoolCalcInfo mCalc, Machinetool machine, MillMachineAPI machAPI)
                   : base(mCalc.Name, string.Empty)
        {
            MachineInfo = mCalc;
            Machine = machine;
            mMachineConnect = new MillMachineConnect(machAPI, $"{mCalc?.Name}");
        }
        public override string ToString()
        {
            return Name;
        }
        public String APIVersion
        {
            get
            {
                // APIVersion needs only the connection, not its process, so it can be non-empty
                // while the other machine values are still empty.
                if(MachineConnect != null)
                    return MachineConnect.APIVersion;
                return string.Empty;
            }
        }
        public String SerialNumber
        {
            get
            {
                if(MachineConnect != null && MachineConnect.MachineProcess != null)
                    return MachineConnect.MachineProcess.GetSerialNumber();
                return string.Empty;
            }
        }
        public String Firmware
        {
            get
            {
                if(MachineConnect != null && MachineConnect.MachineProcess != null)
                    return MachineConnect.MachineProcess.GetFirmwareVer();
                return string.Empty;
            }
        }
        /// <summary>
        /// Maps the machine state reported by the process to a translated label. Any state outside
        /// the five handled values shows the generic unknown text, and a missing connection or
        /// process yields an empty string instead.
        /// </summary>
        public String State
        {
            get
            {
                if(MachineConnect != null && MachineConnect.MachineProcess != null)
                {
                    switch(MachineConnect.MachineProcess.GetMachineState())
                    {
                        case MachineState.Offline:
                            return MultiLanguageUtil.TranslateStringID("MachineConnect_State_Offline", "Offline");
                        case MachineState.Initializing:
                            return MultiLanguageUtil.TranslateStringID("MachineConnect_State_Initializing", "Initializing");
                        case MachineState.Ready:
                            return MultiLanguageUtil.TranslateStringID("MachineConnect_State_Ready", "Ready");
                        case MachineState.Milling:
                            return MultiLanguageUtil.TranslateStringID("MachineConnect_State_Milling", "Milling");
                        case MachineState.Error:
                            return MultiLanguageUtil.TranslateStringID("MachineConnect_State_Error", "Error");
                        default:
                            return MultiLanguageUtil.TranslateStringID("General_Unknown", "Unknown");
                    }
                }

                return string.Empty;
            }
        }

        public bool OutputFile(string outFile)
        {
            return (MachineConnect?.MachineProcess != null && MachineConnect.MachineProcess.OutputFile(outFile));
        }

        public bool OpenWindow(string windowName)
        {
            return MachineConnect?.MachineProcess != null && MachineConnect.MachineProcess.OpenWindow(windowName);
        }

        /// <summary>
        /// Both out values start as zero spans, so callers get defined values on failure. The
        /// progress text the process reports is read into a local and not used further.
        /// </summary>
        public bool GetMillProgress(out TimeSpan passTime, out TimeSpan remainTime)
        {
            passTime = new TimeSpan();
            remainTime = new TimeSpan();
            if (MachineConnect?.MachineProcess != null)
            {
                var progress = string.Empty;
                if(MachineConnect.MachineProcess.GetMillProgress(ref progress, ref passTime, ref remainTime))
                    return true;
            }

            return false;
        }

        public string GetToolName(int stockIdx)
        {
            if (MachineConnect?.MachineProcess != null)
            {
                return MachineConnect.MachineProcess.GetToolName(stockIdx);
            }
            return string.Empty;
        }

        public uint GetToolWorkTime(string toolName)
        {
            if (MachineConnect?.MachineProcess != null)
            {
                return MachineConnect.MachineProcess.GetToolWorkTime(toolName);
            }
            return 0;
        }

        public uint GetToolReplaceTime(string toolName)
        {
            if (MachineConnect?.MachineProcess != null)
            {
                return MachineConnect.MachineProcess.GetToolReplaceTime(toolName);
            }
            return 0;
        }

        /// <summary>
        /// Clearing the cache before raising PropertyChanged matters: the binding reads ToolStock
        /// again in response, and only a null cache makes the getter query the process again.
        /// </summary>
        public void TriggerToolStockChanged()
        {
            mToolStock = null;
            NotifyPropertyChanged(nameof(ToolStock));
        }
        
        private List<MagazineEntryItem> mToolStock;
        /// <summary>
        /// Builds the list on the first read after construction or after TriggerToolStockChanged.
        /// Null entries from the process are skipped, and a null result or missing process gives an
        /// empty list, which is cached too.
        /// </summary>
        public List<MagazineEntryItem> ToolStock
        {
            get
            {
                if (mToolStock == null)
                {
                    var toolItems = new List<MagazineEntryItem>();
                    List<MagazineEntry> mes = new List<MagazineEntry>();
                    if (this.MachineConnect?.MachineProcess != null)
                    {
                        mes = this.MachineConnect.MachineProcess.GetToolStock();
                    }

                    if (mes != null)
                    {
                        foreach (var me in mes)
                        {
                            if(me != null)
                                toolItems.Add(new MagazineEntryItem(me));
                        }
                    }

                    mToolStock = toolItems;
                }

                return mToolStock;
            }
        }

        public bool OpenVPanel()
        {
            return MachineConnect?.MachineProcess != null && MachineConnect.MachineProcess.OpenVPanel();
        }

        #region PropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event delegate to a local first, so a handler removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The null-conditional dispose makes a second Destroy call do nothing. Afterwards every
        /// forwarding member takes its fallback path, and ToolStock still returns whatever was
        /// cached.
        /// </summary>
        public void Destroy()
        {
            MachineConnect?.Dispose();
            mMachineConnect = null;
        }
    }
}
