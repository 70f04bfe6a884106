using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// Base of the panel view models: the life cycle hooks of the panel, property change notification and the OK request.
    /// </summary>
    public class PanelViewModel : INotifyPropertyChanged
    {
        public delegate void OKCloseHandler(object sender);

        /// <summary>Raised when the user confirms the panel; the running command then ends.</summary>
        public event OKCloseHandler OKClose;

        public void OnOK()
        {
            OKClose?.Invoke(this);
        }

        public virtual void OnLoadedFirst()
        {
        }

        public virtual void OnLoaded()
        {
        }

        public virtual void OnUnloaded()
        {
        }

        public virtual void OnClosing()
        {
        }

        public virtual void OnRelease()
        {
            OKClose = null;
        }

        public virtual void OnCommandRunning(Command cmd)
        {
        }

        public virtual void OnCommandEnded(Command cmd)
        {
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>View model of a set mode panel that only confirms (sinter pins, part tags, ...).</summary>
    public class SetModeViewModel : PanelViewModel
    {
    }

    public class SinterpinSetViewModel : SetModeViewModel { }
    public class PartTagSetViewModel : SetModeViewModel { }
    public class MovePartViewModel : SetModeViewModel { }
    public class AdjustPartOnAxisViewModel : SetModeViewModel { }

    /// <summary>Selection panel view model for connectors.</summary>
    public class ConnectorSelectionViewModel : SelectionViewModel
    {
        public ConnectorSelectionViewModel(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { }
    }

    /// <summary>Selection panel view model for holes.</summary>
    public class HoleSelectionViewModel : SelectionViewModel
    {
        public HoleSelectionViewModel(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { }
    }

    /// <summary>Selection panel view model for sinter pins.</summary>
    public class SinterpinSelectionViewModel : SelectionViewModel
    {
        public SinterpinSelectionViewModel(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { }
    }

    /// <summary>Selection panel view model for implant interfaces; copies their CAD info and opens their file.</summary>
    public class ImplantInterfaceSelectionViewModel : SelectionViewModel
    {
        public ImplantInterfaceSelectionViewModel(object model, List<object> selectedObjects) : base(model, selectedObjects) { }

        private IEnumerable<ScrewChannel> Interfaces => SelectedObjects.OfType<ScrewChannel>();

        /// <summary>Copies the name hint and the axis of the selected interfaces to the clipboard.</summary>
        public void OnCADInfoCopyToClipboard()
        {
            string text = string.Join(System.Environment.NewLine, Interfaces.Select(s => s.NameHint + "\t" + s.MainAxis));
            if (text.Length > 0)
                System.Windows.Clipboard.SetText(text);
        }

        /// <summary>Opens the model file of the part of the first selected interface with its associated program.</summary>
        public void ViewExternalFile()
        {
            string file = Interfaces.Select(s => s.Part?.ModelPath).FirstOrDefault(f => System.IO.File.Exists(f));
            if (file != null)
                System.Diagnostics.Process.Start(file);
        }
    }

    /// <summary>Selection panel view model for implant interfaces while preparing.</summary>
    public class ImplantInterfaceSelectionPrepareViewModel : ImplantInterfaceSelectionViewModel
    {
        public ImplantInterfaceSelectionPrepareViewModel(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { }

        /// <summary>True while parts of an interface (corners, planes) rather than whole interfaces are selected.</summary>
        public bool IsSubItemsSelecting => SelectedObjects.Any(o => o != null && !(o is ScrewChannel) && !(o is NestedPart));
    }
}
