using System.Collections.Generic;
using System.Reflection;
using fmInterfaceBase.Commands;
using Sylenix.Dental;

namespace fmWPFApp
{
    /// <summary>
    /// Application globals of the WPF framework: hands out the main window's command context and
    /// selection, and the assemblies that hold the project's commands.
    /// </summary>
    public class Globals : fmWPFBase.Globals
    {
        /// <summary>Makes these globals the ones that fmInterfaceBase asks for the command context and UI updates.</summary>
        protected Globals()
        {
            fmInterfaceBase.Globals.CommandContextProvider = GetCommandContext;
            fmInterfaceBase.Globals.UIBuilderUpdateRequested += OnUIBuilderUpdateRequested;
        }

        private void OnUIBuilderUpdateRequested()
        {
            MainAppWindow?.UpdateUIBuilder();
        }

        /// <summary>The current globals when they are framework globals, else null.</summary>
        public static new Globals GetInstance()
        {
            return fmWPFBase.Globals.GetInstance() as Globals;
        }

        /// <summary>The assemblies searched for command types (UI descriptions name commands by type name).</summary>
        public List<Assembly> ProjectAssemblies { get; set; } = new List<Assembly>();

        /// <summary>The main window as framework window, or null.</summary>
        public fmAppWindow MainAppWindow => GetMainAppWindow() as fmAppWindow;

        /// <summary>The command context of the main window's current view.</summary>
        public new CommandContext GetCommandContext()
        {
            return MainAppWindow?.GetCommandContext();
        }

        /// <summary>The selection of the main window's current view.</summary>
        public ObjectSelection ObjectSelection => MainAppWindow?.ObjectSelection;

        /// <summary>True when the product's menus offer the base settings menu (all settings pages) in place of the general settings entry.</summary>
        public virtual bool UsesBaseMenuSettings => false;

        /// <summary>The product's shortcut file, read by the user interface builder when it exists.</summary>
        public virtual string ShortcutsFilePath => string.Empty;

        /// <summary>The overlay's shortcut file; its shortcuts win over the product's. Empty when there is none.</summary>
        public virtual string ShortcutsFilePathOverlay => string.Empty;

        /// <summary>The title shown in the main window.</summary>
        public virtual string GetAppTitle()
        {
            return TranslatedAppName;
        }
    }
}
