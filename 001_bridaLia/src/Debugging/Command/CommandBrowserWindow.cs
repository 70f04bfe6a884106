/*
 * Shows a debugging window that lists each concrete command class with a parameterless constructor
 * found in the program's project assemblies. The list is sorted by simple name and shown by full
 * name. A double click creates a fresh instance of the chosen type and hands it to the command
 * handler. Assemblies whose types partly fail to load still contribute the types that did load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;

namespace bridaLia.Debugging.Command
{
    /// <summary>
    /// Debugging window listing the commands of the program's assemblies; a double click runs one.
    /// </summary>
    public class CommandBrowserWindow : Window
    {
        public CommandBrowserWindow()
        {
            Title = "Command browser";
            Width = 500;
            Height = 600;
            // The programs name the framework's assembly twice (for fmHyperDent and fmInterfaceBase): each is listed once.
            List<Type> commandTypes = (fmWPFApp.Globals.GetInstance()?.ProjectAssemblies ?? new List<Assembly>())
                .Distinct().SelectMany(TypesOf)
                .Where(t => typeof(fmInterfaceBase.Commands.Command).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name).ToList();
            ListBox list = new ListBox { ItemsSource = commandTypes, DisplayMemberPath = "FullName" };
            list.MouseDoubleClick += (s, e) =>
            {
                // Each double click builds a new instance; the constructor filter above ensures
                // Activator finds a parameterless constructor.
                if (list.SelectedItem is Type type)
                    CommandHandler.GetInstance()?.CommandExe((fmInterfaceBase.Commands.Command)Activator.CreateInstance(type));
            };
            Content = list;
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // GetTypes throws when some types cannot load; the exception's Types array holds
                // null for those, so only the loadable ones are kept.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
