/*
 * Appends timestamped, level-tagged lines to one text file; each public method picks a level label
 * (INFO, DEBUG, ALERT or ERROR) and hands its text to Append.
 */
using System;
using System.IO;

namespace Braranex.VisualizzaDoc.WinApp
{
    /// <summary>
    /// Plain text log file: one line per entry with time and level.
    /// </summary>
    internal class AppLogs
    {
        private readonly string _FilePath;
        private readonly object _Lock = new object();

        public AppLogs(string filePath)
        {
            _FilePath = filePath;
        }

        public void AppendInfo(string message)
        {
            Append("INFO", message);
        }

        public void AppendDebug(string message)
        {
            Append("DEBUG", message);
        }

        public void AppendAlert(string message)
        {
            Append("ALERT", message);
        }

        public void AppendFormatAlert(string format, params object[] args)
        {
            // string.Format throws FormatException when the format names more arguments than are
            // given, and nothing here catches it.
            Append("ALERT", string.Format(format, args));
        }

        public void AppendError(string message)
        {
            Append("ERROR", message);
        }

        public void AppendError(Exception ex)
        {
            Append("ERROR", ex.ToString());
        }

        private void Append(string level, string message)
        {
            // The lock lets threads that share this instance append one at a time; other instances
            // writing to the same path are not covered by it.
            lock (_Lock)
            {
                File.AppendAllText(_FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
