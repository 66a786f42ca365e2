/*
 * Backs up named registry keys, lists saved backups, and restores a chosen one.
 */
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IBackupService
    {
        IEnumerable<BackupModel> ListBackups();
        void Restore(BackupModel backup);
        void BackupRegistry(IEnumerable<string> affectedKeys);
    }
}
