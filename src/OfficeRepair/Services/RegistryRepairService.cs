/*
 * Applies the registry part of the repair. The repair actions are written as a .reg script to a
 * temp file, the keys the script touches are reduced to their parent keys and backed up, and only
 * then is the script imported elevated through regedit. The temp file is deleted whether the
 * repair succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions;
using UiPath.Integration.OfficeExtensions.Properties;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{

    internal class RegistryRepairService : IRegistryRepairService
    {
        private readonly IScriptGeneratorService _scriptGeneratorService;
        private readonly IBackupService _backupService;
        private readonly IFileSystemService _fileSystem;
        private readonly IExternalProcessExecutorService _processExecutor;
        private readonly ILoggerService _loggerService;

        public RegistryRepairService(IScriptGeneratorService scriptGeneratorService, IBackupService backupService, IFileSystemService fileSystem, IExternalProcessExecutorService processExecutor, ILoggerService loggerService)
        {
            _scriptGeneratorService = scriptGeneratorService;
            _backupService = backupService;
            _fileSystem = fileSystem;
            _processExecutor = processExecutor;
            _loggerService = loggerService;
        }
        public void ExecuteRepairActions(IEnumerable<OfficeAppInfo> appInfos)
        {
            // Millisecond precision keeps the temp names of runs that start close together
            // distinct.
            var tempFilePath = Path.Combine(Path.GetTempPath(), $"UiPath_OfficeRepair_{DateTime.Now:yyyyMMddHHmmssfff}.reg");

            try
            {
                _loggerService.TraceInformation("Saving the repair actions to " + tempFilePath);

                // Writes the script file and returns the leaf key paths it touches.
                var affectedKeys = _scriptGeneratorService.GenerateRegFile(appInfos, tempFilePath);
                // reg export backs up whole keys with their children, so the leaf paths become the
                // smallest set of parent keys that covers them all.
                var pathsToBackup = KeyPathHelper.GetPathsToBackup(affectedKeys);

                // Backing up first lets a later restore bring back the old values. Failed exports
                // are only logged by the backup service, so the repair still continues.
                _backupService.BackupRegistry(pathsToBackup);
                ExecuteRegFile(tempFilePath);
            }
            catch (Exception ex)
            {
                // Passed on, so the caller does not report a repair that was not applied.
                _loggerService.TraceError(ex.Message);
                // Passed on, so the caller does not go on to the Office repair after a failed
                // registry repair.
                throw;
            }
            finally
            {
                // Runs after success and failure alike, so no script is left in the temp folder.
                DeleteTempExecutionRegFile(tempFilePath);
            }
        }

        private void ExecuteRegFile(string tempFilePath)
        {
            var processInfo = new System.Diagnostics.ProcessStartInfo
            {
                Arguments = @$"""{tempFilePath}""",
                FileName = "regedit",
            };

            _loggerService.TraceInformation("Executing " + processInfo.FileName + " " + processInfo.Arguments);
            // Runs elevated because the script may write outside the current user's hive; the exit
            // code is only logged.
            var exitCode = _processExecutor.ExecuteProcess(processInfo, true);
            _loggerService.TraceInformation($"Executing the repair actions from {tempFilePath} exitCode = {exitCode}");
        }

        private void DeleteTempExecutionRegFile(string tempFilePath)
        {
            try
            {
                // The file system service already logs and swallows its own errors; this catch
                // covers anything that still escapes.
                if (_fileSystem.Exists(tempFilePath))
                {
                    _fileSystem.Delete(tempFilePath);
                }
            }
            catch
            {
                // We cannot do anything here because we should not disturb the repair process
                _loggerService.TraceError(string.Format(Resources.RepairWindow_FailedToDeleteTempFileTemplate, tempFilePath));
            }
        }
    }
}
