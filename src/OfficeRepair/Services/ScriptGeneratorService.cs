/*
 * Builds one .reg script from the repair actions of every selected app, writes it to the given
 * file and returns the keys the script touches so they can be backed up. GetUserFriendlyStepsFor
 * uses the same action factory to describe the steps instead of producing a script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class ScriptGeneratorService : IScriptGeneratorService
    {
        private readonly ILoggerService _loggerService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IRegistry _registryService;
        private readonly IEnvironmentBitnessService _bitnessService;

        public ScriptGeneratorService(ILoggerService loggerService, IFileSystemService fileSystemService, IRegistry registryService, IEnvironmentBitnessService bitnessService)
        {
            _loggerService = loggerService;
            _fileSystemService = fileSystemService;
            _registryService = registryService;
            _bitnessService = bitnessService;
        }

        public IEnumerable<string> GenerateRegFile(IEnumerable<OfficeAppInfo> checkedAppInfos, string fileName)
        {
            var registriesToBackup = new List<string>();
            var regFile = new StringBuilder();
            // This header line, followed by a blank line, marks the file as a version 5 registry
            // script that regedit accepts.
            regFile.AppendLine("Windows Registry Editor Version 5.00");
            regFile.AppendLine();

            foreach (var appInfo in checkedAppInfos)
            {
                var repairAction = RepairOfficeInteropActionFactory.BuildFor(appInfo, _loggerService, _registryService, _bitnessService);

                // The blank line after each app's script keeps the sections of different apps
                // apart.
                regFile.Append(repairAction.GenerateScript(out var affectedKeys));
                regFile.AppendLine();

                // Keys are collected as they are, duplicates included; KeyPathHelper reduces them
                // later.
                registriesToBackup.AddRange(affectedKeys);
            }

            // Write errors are logged and swallowed by the file system service, so the keys are
            // returned even when the file was not written.
            _fileSystemService.WriteToFile(System.IO.Path.GetFullPath(fileName), regFile.ToString());

            return registriesToBackup;
        }

        public IEnumerable<string> GetUserFriendlyStepsFor(OfficeAppInfo appInfo)
        {
            return RepairOfficeInteropActionFactory.BuildFor(appInfo, _loggerService, _registryService, _bitnessService).GetUserFriendlySteps();
        }
    }
}
