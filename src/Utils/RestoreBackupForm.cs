/*
 * Fills a WPF DataGrid with backup names from the backup service and restores a backup chosen by
 * name. Refresh caches the listed backups and toggles which of the grid and the error label is
 * visible. Restore looks the name up in that cache, so Refresh must run before Restore. Unknown
 * names and restore failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;

namespace UiPath.Integration.OfficeExtensions.Utils;

internal class RestoreBackupForm
{
    private readonly DataGrid _restoreGrid;
    private readonly TextBlock _errorMessageLabel;
    private readonly IBackupService _backupService;
    private readonly ILoggerService _loggerService;
    private readonly IMessageBoxService _messageBoxService;

    private static readonly object Lock = new();
    private IEnumerable<OfficeRepair.Models.BackupModel> _availableBackups;

    public RestoreBackupForm(
        DataGrid restoreGrid, 
        TextBlock errorMessageLabel,
        IBackupService backupService,
        ILoggerService loggerService,
        IMessageBoxService messageBoxService)
    {
        _restoreGrid = restoreGrid;
        _errorMessageLabel = errorMessageLabel;
        _backupService = backupService;
        _loggerService = loggerService;
        _messageBoxService = messageBoxService;
    }
    
    public void Restore(string backupName)
    {
        // Matching is exact on Name; if several backups share a name, the first one in the list is
        // used.
        var backup = _availableBackups.FirstOrDefault(x => x.Name == backupName);
        if (backup == null)
        {
            _loggerService.TraceError($"Backup named {backupName} could not be found");
            return;
        }

        try
        {
            _backupService.Restore(backup);
            _loggerService.TraceInformation("Restore successful.");
        }
        catch (Exception e)
        {
            // Only the exception message is logged; the stack trace is dropped.
            _loggerService.TraceError(e.Message);
        }
    }

    public void Refresh()
    {
        _availableBackups = _backupService.ListBackups();
        // The lock is static, so every instance shares it; the service call above runs outside the
        // lock.
        lock (Lock)
        {
            _restoreGrid.Items.Clear();
            foreach (var backup in _availableBackups)
            {
                _restoreGrid.Items.Add(backup.Name);
            }

            // An empty list hides the grid and shows the error label in its place; otherwise the
            // grid is shown and the label hidden.
            if (_restoreGrid.Items.IsEmpty)
            {
                _restoreGrid.Visibility = Visibility.Collapsed;
                _errorMessageLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _restoreGrid.Visibility = Visibility.Visible;
                _errorMessageLabel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
