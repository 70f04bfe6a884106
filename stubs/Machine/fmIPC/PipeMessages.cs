// Stand-in for the messages sent over the pipe to worker processes (fmIPC.PipeServer): each writes itself as one XML element.
using System.Collections.Generic;
using System.Xml.Linq;

namespace fmIPC.PipeServer {
    public enum MsgSeverity {
        Information,
        Error,
        error = Error
    }

    public enum ProgressStatus {
        Running,
        Success,
        Error
    }

    /// <summary>Base of the pipe messages.</summary>
    public abstract class PipeMessage {
        protected abstract XElement Build();

        public string ToXML() => Build().ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>A text for the clients' message output.</summary>
    public class TextMessage : PipeMessage {
        public string Text { get; set; }
        public MsgSeverity Severity { get; set; }
        public bool OverwriteLast { get; set; }

        protected override XElement Build() => new XElement("text", new XAttribute("severity", Severity),
            new XAttribute("overwritelast", OverwriteLast), Text ?? string.Empty);
    }

    /// <summary>A named status with parameters, e.g. tpcalculationstart with its parts.</summary>
    public class StatusMessage : PipeMessage {
        private readonly List<KeyValuePair<string, string>> mParams = new List<KeyValuePair<string, string>>();

        public StatusMessage(string status) {
            Status = status;
        }

        public string Status { get; }

        public void AddParam(string name, string value) {
            mParams.Add(new KeyValuePair<string, string>(name, value));
        }

        protected override XElement Build() {
            var element = new XElement("status", new XAttribute("name", Status ?? string.Empty));
            foreach (var param in mParams)
                element.Add(new XElement("param", new XAttribute("name", param.Key), param.Value ?? string.Empty));
            return element;
        }
    }

    /// <summary>Progress of a running job.</summary>
    public class ProgressMessage : PipeMessage {
        public int MaxValue { get; set; }
        public int ProgressValue { get; set; }
        public ProgressStatus Status { get; set; }

        protected override XElement Build() => new XElement("progress", new XAttribute("value", ProgressValue),
            new XAttribute("max", MaxValue), new XAttribute("status", Status));
    }
}
