/*
 * Reads flags and values from the process command line and applies them at startup.
 * CommandLineArgs rebuilds the argument list on every access, and the lookup methods scan it,
 * comparing each argument's leading characters to a flag without regard to case.
 * EvaluateCommandLineParameters uses those lookups for several jobs: it sends an error log path to
 * the interface base globals, and it stores the config database and temp paths in the AppGlobals
 * settings. It applies each "-s:name:value" pair as a setting and, when macros are allowed, hands
 * an existing file path to the macro handler. Failures are logged and shown in an error message
 * box instead of being thrown.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmUtilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace bridaLia.AppLogic
{
    public static class CommandLineHandler
    {
        /// <summary>
        /// Properties
        /// </summary>
        #region

        public static List<string> CommandLineArgs
        {
            get
            {
                // A new list is built on each access, so callers can change it without affecting
                // later reads.
                List<string> args = Environment.GetCommandLineArgs().ToList<string>();

                // Skip the first one, which is alwaus the path to the executable
                args.RemoveAt(0);
                return args;
            }
        }

        #endregion


        /// <summary>
        /// Methods
        /// </summary>
        #region

        public static bool IsCommandLineParamExisting(string paramFlag)
        {
            // A flag counts as present only when an argument has exactly its length and matches it
            // ignoring case. So "-debug" matches "-DEBUG" but not "-debug:1", and arguments
            // carrying a value must be looked up with GetCommandLineValue instead. A null or empty
            // flag is reported as absent.
            if (string.IsNullOrEmpty(paramFlag))
            {
                return false;
            }

            Logger logger = new Logger("bridaLia.AppLogic.CommandLineHandler");
            try
            {
                List<string> commandLineArgs = CommandLineArgs;

                logger.Log_Debug(string.Format("Check existence of command line parameter '{0}'", paramFlag));
                if ((commandLineArgs != null) && (commandLineArgs.Count > 0))
                {
                    int size = paramFlag.Length;

                    foreach (string s in commandLineArgs)
                    {
                        if (s.Length != size)
                        {
                            continue;
                        }

                        // With equal lengths the substring is the whole argument, so this is a
                        // case-insensitive whole-argument comparison.
                        if (StringUtil.EqualsNonCaseSensitive(s.Substring(0, size), paramFlag))
                        {
                            logger.Log_Debug(string.Format("command line parameter '{0}' exists.", paramFlag));
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and shown to the user, and the flag is then reported as
                // absent.
                logger.Log_Debug(e.Message);
                LocString sTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, sTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
            }

            return false;
        }

        public static bool IsCommandLineParamExisting(List<string> paramFlags)
        {
            // Returns true as soon as any flag in the list is present; null or empty entries are
            // skipped, and a null or empty list gives false.
            if ((paramFlags == null) || (paramFlags.Count == 0))
            {
                return false;
            }

            foreach (string paramFlag in paramFlags)
            {
                if (string.IsNullOrEmpty(paramFlag))
                {
                    continue;
                }
                if (IsCommandLineParamExisting(paramFlag))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool GetCommandLineValue<T>(string paramFlag, ref T val)
        {
            // val is reset before any check, so on every false return the caller's variable holds
            // default(T) rather than an earlier value.
            val = default(T);
            if (string.IsNullOrEmpty(paramFlag))
            {
                return false;
            }

            Logger logger = new Logger("bridaLia.AppLogic.CommandLineHandler");
            try
            {
                List<string> commandLineArgs = CommandLineArgs;

                logger.Log_Debug(string.Format("Search value for command line parameter '{0}'", paramFlag));
                if ((commandLineArgs != null) && (commandLineArgs.Count > 0))
                {
                    int size = paramFlag.Length;

                    foreach (string s in commandLineArgs)
                    {
                        // Only arguments longer than the flag are considered. For example,
                        // "-temppath:D:\tmp" checked against "-temppath:" (10 characters) yields
                        // the value "D:\tmp".
                        if (s.Length <= size)
                        {
                            continue;
                        }

                        if (StringUtil.EqualsNonCaseSensitive(s.Substring(0, size), paramFlag))
                        {
                            string sValue = s.Substring(size);
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                // Convert.ChangeType turns the text into T; if it cannot, it
                                // throws, and the catch below reports it and returns false with
                                // val still at default.
                                val = (T)Convert.ChangeType(sValue, typeof(T));
                                return true;
                            }
                            else
                            {
                                string sMsg = string.Format("Value for start parameter '{0}' is empty.", paramFlag);
                                logger.Log_Debug(sMsg);
                                LocString sTitle = new LocString("Msg_Title_Error", "Error");
                                CustomMessageBox.ShowMessageBox(sMsg, sTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
                            }

                            // Only the first argument that starts with the flag is used; later
                            // occurrences are ignored.
                            break;
                        }
                    }  // foreach
                }
            }
            catch (Exception e)
            {
                string sMsg = string.Format("Failed to get start parameter value of '{0}':\n{1}", paramFlag, e.Message);
                logger.Log_Debug(sMsg);
                LocString sTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(sMsg, sTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
            }

            return false;
        }

        public static bool GetCommandLineValue<T>(List<string> paramFlags, ref T val)
        {
            // Flags are tried in list order and the first one that yields a value wins, so earlier
            // entries take priority; each failed attempt resets val to default.
            val = default(T);
            if ((paramFlags == null) || (paramFlags.Count == 0))
            {
                return false;
            }

            foreach (string paramFlag in paramFlags)
            {
                if (string.IsNullOrEmpty(paramFlag))
                {
                    continue;
                }
                if (GetCommandLineValue(paramFlag, ref val))
                {
                    return true;
                }
            }

            return false;
        }

        public static void EvaluateCommandLineParameters(AppGlobals appGlobals)
        {
            Logger logger = new Logger("bridaLia.AppLogic.CommandLineHandler");
            try
            {
                logger.Log_Debug("App(...) - checking overlay(...)");

                // GetCommandLineValue resets sValue on every call, so a flag that is missing never
                // inherits the value of the flag read before it.
                string sValue = null;

                string sErrLog = null;
                if (GetCommandLineValue("-errlog:", ref sValue))
                {
                    sErrLog = sValue;
                }
                if (!string.IsNullOrEmpty(sErrLog))
                {
                    fmInterfaceBase.Globals.SetLogFile(sErrLog);
                }

                string sConfigDBPath = null;
                if (GetCommandLineValue("-configdbpath:", ref sValue))
                {
                    sConfigDBPath = sValue;
                }

                string sTempPath = null;
                if (GetCommandLineValue("-temppath:", ref sValue))
                {
                    sTempPath = sValue;
                }

                if (appGlobals != null)
                {
                    if (!string.IsNullOrEmpty(sConfigDBPath))
                    {
                        appGlobals.SetValue("configdbpath", sConfigDBPath);
                    }
                    if (!string.IsNullOrEmpty(sTempPath))
                    {
                        appGlobals.SetValue("temppath", sTempPath);
                    }

                    // restartrequired is reset to false on every evaluation, whatever the
                    // arguments say.
                    appGlobals.SetValue("restartrequired", false);
                }

                List<string> commandLineArgs = CommandLineArgs;
                if ((commandLineArgs != null) && (commandLineArgs.Count > 0))
                {
                    string flagSetting = "-s:";
                    int size = flagSetting.Length;

                    foreach (string s in commandLineArgs)
                    {
                        if (s.Length <= size)
                        {
                            continue;
                        }

                        if (StringUtil.EqualsNonCaseSensitive(s.Substring(0, size), flagSetting))
                        {
                            // The argument is split at every colon: "-s:dbhost:C:\data" gives
                            // "-s", "dbhost", "C", "\data". The loop below rejoins the parts from
                            // index 2 on, so the setting name is "dbhost" and the value is
                            // "C:\data". "-s:dbhost" has only two parts and sets the command line
                            // exit code instead.
                            string[] strSettigDetail = s.Split(':');
                            if (strSettigDetail.Length >= 3)
                            {
                                if (strSettigDetail.Length > 3)
                                {
                                    string t = strSettigDetail[2];
                                    for (int i = 3; i < strSettigDetail.Length; i++)
                                    {
                                        t = t + ":" + strSettigDetail[i];
                                    }
                                    strSettigDetail[2] = t;
                                }

                                appGlobals.SetValue(strSettigDetail[1], strSettigDetail[2]);
                            }
                            else
                            {
                                Sylenix.Utils.ExitCode.LastErrorCode = Sylenix.Utils.ExitCode.EXC_CMDLINE();
                            }
                        }
                        else if((Globals.GetInstance()?.AllowMacros ?? false) && System.IO.File.Exists(s))
                        {
                            //if string is an existing file path --> assume it is a macro
                            MacroHandler.GetInstance().LoadFile = s;
                        }
                    }  // foreach
                }
            }
            catch (Exception e)
            {
                // A failure here stops processing of any remaining arguments; it is logged and
                // shown to the user.
                logger.Log_Debug("App(...) - checking overlay(...) ended with error " + e.Message);
                LocString sTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, sTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
            }
        }

        #endregion
    }
}
