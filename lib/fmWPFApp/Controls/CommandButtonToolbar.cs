using System.Windows.Controls;

namespace fmWPFApp.Controls
{
    /// <summary>A toolbar of the user interface description: a row of command groups, named after its toolbar id.</summary>
    public class CommandButtonToolbar : StackPanel
    {
        public CommandButtonToolbar(string toolbarId)
        {
            Orientation = Orientation.Horizontal;
            ToolbarId = toolbarId;
            if (System.CodeDom.Compiler.CodeGenerator.IsValidLanguageIndependentIdentifier(toolbarId ?? string.Empty))
            {
                Name = toolbarId;
            }
        }

        public string ToolbarId { get; }
    }
}
