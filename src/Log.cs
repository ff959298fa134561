/*
 * Static logging helpers. Only LogMessage produces output, writing through
 * System.Diagnostics.Trace; the exception and debug entry points take their arguments and return
 * without doing anything. GetNameForGuid looks up a name for a GUID under the machine-wide preview
 * handler registration key. The nested settings class only holds fields and has no behavior.
 */
using System;
using System.Diagnostics;

namespace RenneBex
{
    /// <summary>
    /// Placeholder for all logging-Methods
    /// </summary>
    internal static class Log
    {
        internal static void LogException(string msg, Exception e)
        {
        }

        internal static void LogDebugMessage(string msg)
        {
        }

        internal static void LogMessage(string msg)
        {
            Trace.WriteLine(msg);
        }

        internal static string GetNameForGuid(Guid g)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers");
            // The value name is the GUID in its default hyphenated form wrapped in braces, as in
            // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}. If no value has that name, GetValue returns
            // null and Convert.ToString turns it into an empty string.
            string name = Convert.ToString(key.GetValue("{" + g.ToString() +"}"));
            return name;
        }

        /// <summary>
        /// Settings of a list control: the obfuscated members are those of ShellListView, the named
        /// ones those of DriveList.
        /// </summary>
        internal class ListControlSettings
        {
            internal System.Drawing.Color EncryptedColor;
            internal System.Drawing.Color CompressedColor;
            internal EventHandler Populated;
            internal System.Collections.Generic.List<string> DroppedFiles;
            internal System.Timers.Timer RefreshTimer;
            internal int AutoScrollDelay;
            internal bool CheckSelectionExists;
            internal bool ShowRecycleBin;
            internal bool ShowDetails;
            internal bool ShowParentFolder;
            internal bool ShowFolders;
            internal string ColumnNameText;
            internal string ColumnFreeText;
            internal int ErrorLevelPercent;
            internal int WarnLevelPercent;
            internal System.Drawing.Color PercentBarColor;
            internal System.Drawing.Color PercentBarErrorColor;
            internal System.Drawing.Color PercentBorderColor;
            internal System.Drawing.Color PercentFillColor;
        }
    }
}
