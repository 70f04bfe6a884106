using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// Entry of the check-up list: a part in its blank, or a blank (slot) holding no shown part.
    /// </summary>
    public class PartBlankItem : INotifyPropertyChanged
    {
        private bool mIsEnabled = true;

        public PartBlankItem(NestedPart part, uint index)
            : this(part, index, (uint)(part?.Model?.FixtureSlotIdx ?? 0))
        {
        }

        public PartBlankItem(NestedPart part, uint index, uint slotIdx)
        {
            Part = part;
            Index = index;
            SlotIdx = slotIdx;
        }

        public PartBlankItem(BlankModel model, uint slotIdx)
        {
            mModel = model;
            SlotIdx = slotIdx;
        }

        private BlankModel mModel;

        public NestedPart Part { get; private set; }

        /// <summary>The blank model of the part, or the blank model of an empty entry.</summary>
        public BlankModel Model => Part?.Model ?? mModel;

        /// <summary>True for a blank entry without part.</summary>
        public bool IsEmpty => Part == null;

        /// <summary>Position of the part in the list.</summary>
        public uint Index { get; private set; }

        /// <summary>Fixture slot of the blank.</summary>
        public uint SlotIdx { get; private set; }

        public string Name => Part?.Part?.Name ?? Model?.GetBlank()?.ToString() ?? string.Empty;

        /// <summary>The group of the entry in the check-up list: its blank, by slot number and name.</summary>
        public string GroupKey => ((SlotIdx + 1) + " " + (Model?.GetBlank()?.DisplayName ?? Model?.GetBlank()?.Name)).Trim();

        /// <summary>Whether the entry can be chosen (its part still exists).</summary>
        public bool IsEnabled
        {
            get => mIsEnabled;
            private set
            {
                mIsEnabled = value;
                Notify("IsEnabled");
            }
        }

        public void Reupdate(uint slotIdx, uint index)
        {
            SlotIdx = slotIdx;
            Index = index;
            UpdateDependentProperties();
        }

        public void CheckEnabled()
        {
            IsEnabled = Part == null || !Part.IsDeleted();
        }

        /// <summary>Tells the view that the values read from the part may have changed.</summary>
        public void UpdateDependentProperties()
        {
            Notify(null);
        }

        public void Destroy()
        {
            Part = null;
            mModel = null;
            PropertyChanged = null;
        }

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
