// Stand-in for the machine's virtual control panel (VPanel): shows a machine's state and current job and can cancel the job.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Sylenix.Dental {
    /// <summary>A small window refreshing the machine's state every second; one per machine.</summary>
    public class VPanel : Window {
        private static readonly Dictionary<MillMachineProcess, VPanel> sOpen = new Dictionary<MillMachineProcess, VPanel>();

        private readonly MillMachineProcess mMachine;
        private readonly TextBlock mText = new TextBlock { Margin = new Thickness(8) };
        private readonly DispatcherTimer mTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public VPanel(MillMachineProcess machine) {
            mMachine = machine;
            Title = "VPanel " + machine.Name;
            SizeToContent = SizeToContent.WidthAndHeight;
            var cancel = new Button { Content = "Cancel job", Margin = new Thickness(8) };
            cancel.Click += (s, e) => { mMachine.CancelJob(); Refresh(); };
            var panel = new StackPanel();
            panel.Children.Add(mText);
            panel.Children.Add(cancel);
            Content = panel;
            mTimer.Tick += (s, e) => Refresh();
            Loaded += (s, e) => { Refresh(); mTimer.Start(); };
            Closed += (s, e) => mTimer.Stop();
        }

        /// <summary>Shows the machine's panel, or brings the open one to the front.</summary>
        public static bool Open(MillMachineProcess machine) {
            if (!sOpen.TryGetValue(machine, out VPanel panel)) {
                sOpen[machine] = panel = new VPanel(machine);
                panel.Closed += (s, e) => sOpen.Remove(machine);
                panel.Show();
            }
            panel.Activate();
            return true;
        }

        private void Refresh() {
            mText.Text = $"{mMachine.Name}\n{mMachine.State}\n{mMachine.CurrentJob ?? "-"}\n{string.Join("\n", mMachine.Errors)}";
        }
    }
}
