namespace fmInterfaceBase.PropertyGridPanelFiltering {
    /// <summary>An entry of a filter list: the name shown, the id it stands for, and whether it is checked.</summary>
    public class enumItem {
        public enumItem(string name, string id, bool isChecked) {
            Name = name;
            ID = id;
            Checked = isChecked;
        }

        public string Name { get; }
        public string ID { get; }
        public bool Checked { get; set; }

        public override string ToString() { return Name; }
    }
}
