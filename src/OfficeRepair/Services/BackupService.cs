/*
 * Backs up registry keys by running reg export into a new timestamped folder under
 * LOCALAPPDATA\UiPath\Backups, then records the exported .reg files in a JSON descriptor inside
 * that folder. BackupRegistry creates the folders, exports each key through BackupSingleKey and
 * writes the descriptor last. ListBackups finds backups again by searching the root recursively
 * for descriptor files. Restore imports the files a descriptor lists, elevated, one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class BackupService : IBackupService
    {
        /// <summary>
        /// Resolved once, on first use of the class. Each backup run adds its own subfolder here,
        /// and ListBackups searches this whole tree.
        /// </summary>
        private static readonly string BackupFolderPath = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA")!, @"UiPath\Backups\");
        private readonly IFileSystemService _fileSystem;
        private readonly IExternalProcessExecutorService _processExecutor;
        private readonly ILoggerService _loggerService;
        private readonly IJsonSerializerService _jsonSerializerService;

        public BackupService(IFileSystemService fileSystem,
            IExternalProcessExecutorService processExecutor,
            ILoggerService loggerService,
            IJsonSerializerService jsonSerializerService)
        {
            _fileSystem = fileSystem;
            _processExecutor = processExecutor;
            _loggerService = loggerService;
            _jsonSerializerService = jsonSerializerService;
        }

        public void BackupRegistry(IEnumerable<string> affectedKeys)
        {
            // CreateFolder below would also create this root, so this check only avoids a
            // redundant call for the common case.
            if (!_fileSystem.FolderExists(BackupFolderPath))
            {
                _fileSystem.CreateFolder(BackupFolderPath);
            }

            var creationDate = DateTime.Now;
            // The same name is used for the folder and for the descriptor, so each descriptor sits
            // inside the folder whose files it lists.
            var fileNameWithoutExtension = $"UiPath_OfficeRepair_{creationDate:yyyyMMddHHmmss}";
            var currentBackupFolder = Path.Combine(BackupFolderPath, fileNameWithoutExtension);
            _fileSystem.CreateFolder(currentBackupFolder);

            // ToList forces every export to run here, before the descriptor is written. Failed
            // exports return null and are filtered out, so ContainingFiles lists only files that
            // reg produced.
            var backupModel = new BackupModel
            {
                CreationDate = creationDate,
                ContainingFiles = affectedKeys.Select(x => BackupSingleKey(x, currentBackupFolder)).Where(x => x != null).ToList()
            };

            // Written after all exports, so a descriptor exists only for a run that got this far;
            // if every export failed it still exists with an empty file list.
            var descriptorFilePath = Path.Combine(currentBackupFolder, $"{fileNameWithoutExtension}.json");
            _fileSystem.WriteToFile(descriptorFilePath, _jsonSerializerService.Serialize(backupModel));
        }

        private string BackupSingleKey(string keyToBackup, string rootFolder)
        {
            // A fresh GUID name keeps files distinct within the folder and avoids building a file
            // name from a key path, whose backslashes cannot appear in a file name.
            var backupFileName = $"{Guid.NewGuid()}.reg";
            var backupFilePath = Path.Combine(rootFolder, backupFileName);

            var processInfo = new System.Diagnostics.ProcessStartInfo
            {
                Arguments = $"EXPORT \"{keyToBackup}\" \"{backupFilePath}\"",
                FileName = "reg"
            };

            _loggerService.TraceInformation("Executing " + processInfo.FileName + " " + processInfo.Arguments);
            // Exporting needs no elevation; a failed export, such as of a key that does not exist
            // yet, is logged with its exit code and left out of the descriptor.
            var exitCode = _processExecutor.ExecuteProcess(processInfo, false);
            _loggerService.TraceInformation($"Created backup for key {keyToBackup} in file {backupFilePath} exitCode = {exitCode}");
            // A null result is the signal BackupRegistry uses to drop this key from the
            // descriptor.
            return exitCode == 0 ? backupFilePath : null;
        }

        public IEnumerable<BackupModel> ListBackups()
        {
            // With the services in this document, a missing root yields an empty list, and an
            // unreadable or malformed descriptor yields null from Deserialize rather than an
            // exception, so the null filter handles both the catch and the default result.
            return _fileSystem.EnumerateFiles(BackupFolderPath, "*.json", SearchOption.AllDirectories)
                .Select(x =>
                {
                    try
                    {
                        return _jsonSerializerService.Deserialize<BackupModel>(_fileSystem.ReadAllText(x));
                    }
                    catch (Exception ex)
                    {
                        _loggerService.TraceWarning($"Could not deserialize file {x}: {ex.Message}");
                        return null;
                    }
                })
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Files are imported in descriptor order. A failed import throws from RestoreRegFile, so
        /// the files after it are not imported, and the earlier ones stay applied.
        /// </summary>
        public void Restore(BackupModel backup)
        {
            foreach (var regFile in backup.ContainingFiles)
            {
                RestoreRegFile(regFile);
            }
        }

        private void RestoreRegFile(string restoreFilePath)
        {
            var processInfo = new System.Diagnostics.ProcessStartInfo
            {
                Arguments = $@"import ""{restoreFilePath}""",
                FileName = "reg",
            };

            _loggerService.TraceInformation("Executing " + processInfo.FileName + " " + processInfo.Arguments);
            // Imports write to the registry and run elevated; exports in BackupSingleKey run
            // without elevation.
            var exitCode = _processExecutor.ExecuteProcess(processInfo, true);
            _loggerService.TraceInformation($"Executed the restore actions from {restoreFilePath} exitCode = {exitCode}");

            // Any nonzero exit code is treated as failure and stops Restore.
            if (exitCode != 0)
            {
                throw new RepairActionException($"Failed to restore the registries from file {restoreFilePath}, return code {exitCode}");
            }
        }
    }
}
