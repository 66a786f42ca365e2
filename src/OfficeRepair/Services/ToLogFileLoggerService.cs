/*
 * Logger that appends each message as a line to a named file under LOCALAPPDATA\UiPath\Logs and
 * also passes it to a log writer; warnings and errors are written the same way.
 */
using System;
using System.IO;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class ToLogFileLoggerService : ILoggerService
    {
        private static readonly string LogFolderPath = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA")!, @"UiPath\Logs\");

        private readonly string _fileName;
        private readonly ILogWriter _logWriter;

        public ToLogFileLoggerService(string fileName, ILogWriter logWriter)
        {
            // The name is taken relative to the log folder, so callers pass only a file name.
            _fileName = Path.Combine(LogFolderPath, fileName);
            _logWriter = logWriter;
        }

        public void TraceInformation(string message)
        {
            // AppendAllText creates the file but not the folder; if the Logs folder is missing it
            // throws, and the log writer below is not reached.
            File.AppendAllText(_fileName, message + Environment.NewLine);
            _logWriter.Trace(message);
        }

        public void TraceWarning(string message)
        {
            TraceInformation(message);
        }

        public void TraceError(string message)
        {
            TraceInformation(message);
        }

        /// <summary>
        /// A file log has nothing to clear, so Reset does nothing.
        /// </summary>
        public void Reset()
        {
        }
    }
}
