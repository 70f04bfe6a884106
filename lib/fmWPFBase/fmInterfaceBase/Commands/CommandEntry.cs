using System;
using System.Reflection;
using Sylenix.Utils;

namespace fmInterfaceBase.Commands {
    /// <summary>A command type as the user interface offers it: its id, label, icon and whether it can run now.</summary>
    public class CommandEntry {
        public CommandEntry(Type cmdType) : this(cmdType?.Name, cmdType) { }

        public CommandEntry(string id, Type cmdType) {
            ID = id ?? cmdType?.Name ?? string.Empty;
            CmdType = cmdType;
        }

        public string ID { get; }
        public Type CmdType { get; }

        /// <summary>The label from the command type's static GetLabel(cc); the id when it has none.</summary>
        public LocString GetLabel(CommandContext cc) {
            return CallStatic("GetLabel", cc) as LocString ?? new LocString(ID, ID);
        }

        /// <summary>The icon name from the command type's static GetIconName(cc).</summary>
        public string GetIconName(CommandContext cc) {
            return CallStatic("GetIconName", cc) as string ?? string.Empty;
        }

        /// <summary>True when the type's static CanBeExecuted(cc), the command handler and the application allow it.</summary>
        public bool CanBeExecuted(CommandContext cc) {
            if (CmdType == null || !typeof(Command).IsAssignableFrom(CmdType))
                return false;
            object ok = CallStatic("CanBeExecuted", cc);
            if (ok is bool b && !b)
                return false;
            CommandHandler handler = CommandHandler.GetInstance();
            return handler.CommandCanBeExecutedInContext(CmdType, cc) && handler.ApplicationAllows(this, cc);
        }

        /// <summary>Creates a command of this type (with its parameterless constructor).</summary>
        public Command CreateCommand() {
            return CmdType == null ? null : Activator.CreateInstance(CmdType) as Command;
        }

        private object CallStatic(string name, CommandContext cc) {
            for (Type t = CmdType; t != null && t != typeof(object); t = t.BaseType) {
                MethodInfo m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, new[] { typeof(CommandContext) }, null);
                if (m != null)
                    return m.Invoke(null, new object[] { cc });
            }
            return null;
        }
    }

    /// <summary>Describes a command for the command lists of the user interface (id, label, description, icons, group).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute {
        public CommandAttribute(string id, bool isDialog, string labelId, string descriptionId, Type commandType, object group, string iconName, string largeIconName)
            : this(id, isDialog, labelId, descriptionId, commandType, group, new[] { iconName }, new[] { largeIconName }) { }

        public CommandAttribute(string id, bool isDialog, string labelId, string descriptionId, Type commandType, object group, string[] iconNames, string[] largeIconNames) {
            ID = id;
            IsDialog = isDialog;
            LabelID = labelId;
            DescriptionID = descriptionId;
            CommandType = commandType;
            Group = group;
            IconNames = iconNames ?? new string[0];
            LargeIconNames = largeIconNames ?? new string[0];
        }

        public string ID { get; }
        public bool IsDialog { get; }
        public string LabelID { get; }
        public string DescriptionID { get; }
        public Type CommandType { get; }
        /// <summary>The group the command belongs to: a command type or a name (may be null or empty).</summary>
        public object Group { get; }
        public string[] IconNames { get; }
        public string[] LargeIconNames { get; }
    }
}
