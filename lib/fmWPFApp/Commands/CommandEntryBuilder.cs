/*
 * Resolves a command id to a CommandEntry by scanning assemblies for a concrete Command subclass
 * whose simple or full name matches, ignoring case. Each answer is cached by id until Clear
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using fmInterfaceBase.Commands;

namespace fmWPFApp.Commands
{
    /// <summary>
    /// Finds the command entries named in the user interface description: the name is the class
    /// name of a command in the project assemblies (Globals.ProjectAssemblies).
    /// </summary>
    public class CommandEntryBuilder
    {
        private static CommandEntryBuilder sInstance;
        private readonly Dictionary<string, CommandEntry> mEntries = new Dictionary<string, CommandEntry>(StringComparer.OrdinalIgnoreCase);

        public static CommandEntryBuilder Instance => sInstance ?? (sInstance = new CommandEntryBuilder());

        /// <summary>The entry of the command class with the given name, or null when there is none.</summary>
        public CommandEntry FindCommandEntry(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (mEntries.TryGetValue(id, out CommandEntry entry))
            {
                return entry;
            }
            Type type = FindCommandType(id);
            entry = type != null ? new CommandEntry(type) : null;
            // Misses are cached as null too, so an unknown id is scanned only once. A command in
            // an assembly added later is found only after Clear.
            mEntries[id] = entry;
            return entry;
        }

        private static Type FindCommandType(string id)
        {
            List<Assembly> assemblies = Globals.GetInstance()?.ProjectAssemblies;
            // A null or empty project list falls back to every assembly loaded in the app domain.
            IEnumerable<Assembly> search = assemblies != null && assemblies.Count > 0 ? assemblies : (IEnumerable<Assembly>)AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in search)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some of an assembly's types fail to load, the loaded ones are still
                    // searched. The failed ones come back as null and are skipped below.
                    types = ex.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && !type.IsAbstract && typeof(Command).IsAssignableFrom(type)
                        && (string.Equals(type.Name, id, StringComparison.OrdinalIgnoreCase) || string.Equals(type.FullName, id, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The first match wins, in assembly order then type order, so a name used
                        // in two assemblies resolves to the earlier assembly's type.
                        return type;
                    }
                }
            }
            return null;
        }

        internal void Clear()
        {
            mEntries.Clear();
        }
    }
}
