/*
 * Holds the values the project manager's list shows for one saved project, read from the info of
 * its project file. Both constructors start from the same defaults: empty strings, zero numbers
 * and an empty part list. The constructor that takes a manager item fills the values once.
 * ReinitFromInfo can be called again on the same item to refresh it, and it reports every property
 * to bindings as changed in one notification. Destroy empties the part list and removes all
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// A saved project (blank with its parts) as listed by the project manager.
    /// </summary>
    public class ProjectItem : INotifyPropertyChanged
    {
        public ProjectItem()
        {
        }

        /// <summary>
        /// With a null managerItem nothing is read, so the item keeps the same defaults as the
        /// parameterless constructor.
        /// </summary>
        public ProjectItem(ModelDatabaseManagerItem managerItem)
        {
            if (managerItem != null)
                ReinitFromInfo(new ModelDatabaseInfo(managerItem.DatabaseFile), managerItem.DatabaseFile);
        }

        public string DatabaseFile { get; private set; } = string.Empty;
        public string BlankName { get; private set; } = string.Empty;
        public string BlankTypeName { get; private set; } = string.Empty;
        /// <summary>Blank type the project was saved with.</summary>
        public string OriginalBlankTypeName { get; private set; } = string.Empty;
        public string BlankCharge { get; private set; } = string.Empty;
        public string MaterialScalingName { get; private set; } = string.Empty;
        /// <summary>Material of the blank (the list groups by it).</summary>
        public string MaterialName { get; private set; } = string.Empty;
        public double ScalingValue { get; private set; }
        public string ColorID { get; private set; } = string.Empty;
        public double BlankHeightValue { get; private set; }
        /// <summary>The names the list sorts and groups by: the colour and the height.</summary>
        public string ColorName => ColorID;
        public string ColorString => ColorID;
        public double BlankHeight => BlankHeightValue;
        public DateTime LastWriteTime { get; private set; }
        public List<string> PartCollection { get; private set; } = new List<string>();

        public bool IsMaterialGroupsExpanded { get; set; }
        public bool IsColorGroupsExpanded { get; set; }

        /// <summary>Reads the item from the info of the given project file.</summary>
        public void ReinitFromInfo(ModelDatabaseInfo info, string databaseFile)
        {
            // The path is stored even when info is null; the other values then keep whatever they
            // held before.
            DatabaseFile = databaseFile ?? string.Empty;
            if (info != null)
            {
                BlankName = info.BlankName ?? string.Empty;
                BlankTypeName = info.BlankTypeName ?? string.Empty;
                OriginalBlankTypeName = BlankTypeName;
                BlankCharge = info.BlankCharge ?? string.Empty;
                // MaterialScalingName and MaterialName both take info.MaterialName, so the two
                // always hold the same text after a read.
                MaterialScalingName = info.MaterialName ?? string.Empty;
                MaterialName = info.MaterialName ?? string.Empty;
                ScalingValue = info.Scaling;
                ColorID = info.ColorName ?? string.Empty;
                BlankHeightValue = info.BlankHeight;
                LastWriteTime = info.LastWriteTime;
                PartCollection = info.PartNames ?? new List<string>();
            }
            // A null property name tells WPF bindings that every property may have changed. It is
            // raised even when info was null and nothing but the path changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void Destroy()
        {
            PartCollection.Clear();
            // After this, later ReinitFromInfo calls still update the values but notify no
            // bindings.
            PropertyChanged = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
