/*
 * Runs the Office Click-to-Run quick repair. GetRestoreStartInfo builds the command from the
 * Click-to-Run client folder in HKLM and the Office UI language in HKCU; GenerateCommand returns
 * that command as text and Repair runs it elevated. Both stop early when the command cannot be
 * built, because the version is not supported or the registry lacks the needed values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class MicrosoftOfficeRepairService : IMicrosoftOfficeRepairService
    {
        private readonly IExternalProcessExecutorService _processExecutor;
        private readonly IRegistry _registry;
        private readonly ILoggerService _loggerService;

        public MicrosoftOfficeRepairService(IExternalProcessExecutorService processExecutor, IRegistry registry, ILoggerService loggerService)
        {
            _processExecutor = processExecutor;
            _registry = registry;
            _loggerService = loggerService;
        }

        /// <summary>
        /// Returns null when no command can be built; the reason has already been logged when the
        /// registry lookup failed.
        /// </summary>
        public string GenerateCommand(OfficeVersion officeVersion, OfficeBitness bitness)
        {
            var processInfo = GetRestoreStartInfo(officeVersion, bitness);
            if (processInfo == null)
            {
                return null;
            }

            return _processExecutor.GetCommand(processInfo);
        }

        public void Repair(OfficeVersion officeVersion, OfficeBitness bitness)
        {
            var processInfo = GetRestoreStartInfo(officeVersion, bitness);
            if (processInfo == null)
            {
                _loggerService.TraceError("Could not identify the Office installation. Please make sure you have selected the same version as your installed Microsoft Office.");
                return;   
            }

            _loggerService.TraceInformation("Executing " + _processExecutor.GetCommand(processInfo));
            // Runs elevated and blocks until OfficeClickToRun exits.
            _processExecutor.ExecuteProcess(processInfo, true);
        }

        /// <summary>
        /// Check this link for further details on this repair command:
        /// https://docs.microsoft.com/en-us/deployoffice/troubleshoot/command-line-switches-for-the-office-2013-quick-repair-and-full-repair-options
        /// </summary>
        
        private ProcessStartInfo GetRestoreStartInfo(OfficeVersion officeVersion, OfficeBitness bitness)
        {
            // Only versions listed in NewerThan2010 get a command; other versions are not looked
            // up in the registry at all.
            if (!OfficeConstants.NewerThan2010.Contains(officeVersion))
            {
                return null;
            }

            // A missing key or missing ClientFolder value both yield null here.
            var restoreFilePath = GetClickToRunPath();
            if (string.IsNullOrEmpty(restoreFilePath))
            {
                _loggerService.TraceInformation("Could not find ClickToRun information in the registries.");
                return null;
            }

            // A text tag is preferred; the numeric language id is mapped to a tag only when no
            // text tag is stored.
            var language = GetClickToRunLanguage(officeVersion);
            if (string.IsNullOrEmpty(language))
            {
                _loggerService.TraceInformation("Could not detect the Office installation language based on the registries.");
                return null;
            }

            // For example bitness x64 and language en-us give "scenario=Repair platform=x64
            // culture=en-us RepairType=QuickRepair". The folder is joined with a single backslash,
            // so ClientFolder is expected without a trailing one.
            return new ProcessStartInfo
            {
                Arguments = $"scenario=Repair platform={bitness} culture={language} RepairType=QuickRepair",
                FileName = $@"{restoreFilePath}\OfficeClickToRun.exe"
            };
        }

        private string GetClickToRunLanguage(OfficeVersion officeVersion)
        {
            return GetUiLanguageTag(officeVersion) ?? GetLanguageTag(officeVersion);
        }

        private string GetUiLanguageTag(OfficeVersion officeVersion)
        {
            var currentUser = _registry.CurrentUser;
            // The enum's numeric value forms the version folder: a version whose value is 16 reads
            // ...\Office\16.0\Common\LanguageResources.
            using var languageResources = currentUser.OpenSubKey(@$"SOFTWARE\Microsoft\Office\{(int)officeVersion}.0\Common\LanguageResources");
            return languageResources?.GetValue("UILanguageTag")?.ToString();
        }

        private string GetLanguageTag(OfficeVersion officeVersion)
        {
            var currentUser = _registry.CurrentUser;
            using var languageResources = currentUser.OpenSubKey(@$"SOFTWARE\Microsoft\Office\{(int)officeVersion}.0\Common\LanguageResources");
            // Convert.ToInt32 returns 0 for a null string, so a missing key or value gives id 0; a
            // non-numeric value throws FormatException.
            var languageCode = Convert.ToInt32(languageResources?.GetValue("UiLanguage")?.ToString());
            // An id that has no entry in the map gives null, which then makes GetRestoreStartInfo
            // give up.
            return !OfficeConstants.LanguageIdsToLanguages.ContainsKey(languageCode) ? null : OfficeConstants.LanguageIdsToLanguages[languageCode];
        }

        private string GetClickToRunPath()
        {
            // Opened read-only; nothing is written here.
            using var restoreFile = _registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration", false);
            return restoreFile?.GetValue("ClientFolder")?.ToString();
        }
    }
}
