/*
 * Writes timestamped trace lines to a log file named after the current day. The constructor
 * empties or creates that file, so each new LogWriter restarts that day's log; Trace then appends
 * one line per call.
 */
using System;
using System.IO;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// An implementation of the <see cref="ILogWriter"/> interface
    /// </summary>
    internal class LogWriter : ILogWriter
    {
        private readonly string _logPath;

        public LogWriter(string logFolder, string logName)
        {
            Directory.CreateDirectory(logFolder);
            var name = DateTime.Now.ToString("yyyy-MM-dd");
            // This is plain concatenation, so logFolder must end with a path separator or the date
            // joins the folder name.
            _logPath = logFolder + name + logName;
            File.WriteAllText(_logPath, string.Empty);
        }

        public void Trace(string text)
        {
            using (var writer = new StreamWriter(_logPath, true))
            {
                var dateString = DateTime.Now.ToShortDateString();
                writer.WriteLine("[" + dateString + " " + DateTime.Now.ToString("hh:mm:ss tt") + "] " + text);
            }
        }
    }
}
