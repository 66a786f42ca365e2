/*
 * Shows the WPF save-file dialog and returns its result (true, false or null) together with the
 * chosen file's full path.
 */
using Microsoft.Win32;
using System.IO;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class MessageBoxService : IMessageBoxService
    {
        public bool? SaveFileDialog(string filter, string defaultExtension, bool addExtension, string fileName, out string savedFileName)
        {
            var sfd = new SaveFileDialog()
            {
                Filter = filter,
                DefaultExt = defaultExtension,
                AddExtension = addExtension,
                FileName = fileName
            };
            var dialogResult = sfd.ShowDialog();
            // Resolved even when the dialog is cancelled, so callers should check the result
            // before using savedFileName.
            savedFileName = Path.GetFullPath(sfd.FileName);
            return dialogResult;
        }
    }
}
