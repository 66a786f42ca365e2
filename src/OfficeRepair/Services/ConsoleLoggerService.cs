/*
 * Logger that mirrors each message to a base log writer and to a WPF TextBox used as an on-screen
 * console. Warning and error go through TraceInformation, so all levels look alike. Writes are
 * marshalled onto the text box's dispatcher, so background threads may log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class ConsoleLoggerService : ILoggerService
    {
        private readonly TextBox _consoleTextBox;
        private readonly ILogWriter _baseLogger;

        internal ConsoleLoggerService(TextBox consoleTextBox, ILogWriter baseLogger)
        {
            _consoleTextBox = consoleTextBox;
            _baseLogger = baseLogger;
        }

        public void TraceInformation(string message)
        {
            // Invoke is synchronous: the calling thread waits until the UI thread has written both
            // the log line and the text box.
            _consoleTextBox.Dispatcher.Invoke(delegate
            {
                _baseLogger.Trace(message);
                _consoleTextBox.Text += message + Environment.NewLine;
                _consoleTextBox.ScrollToEnd();
            });
        }

        /// <summary>
        /// Unlike the trace methods, this does not go through the dispatcher, so it must be called
        /// on the UI thread that owns the text box.
        /// </summary>
        public void Reset()
        {
            _consoleTextBox.Clear();
        }

        public void TraceWarning(string message)
        {
            TraceInformation(message);
        }

        public void TraceError(string message)
        {
            TraceInformation(message);
        }
    }
}
