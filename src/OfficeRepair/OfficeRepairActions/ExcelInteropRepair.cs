/*
 * Repairs the Excel COM type library registration in the classes root by passing each intended
 * change to an action executor, which may only record or describe it. For the Excel type library
 * key, and on 64-bit systems its WOW6432Node twin, it drops every version subkey except the
 * installed one, removes the wrong-bitness folder and points the right one at the install path. It
 * then removes an empty "2.8" subkey from the Office type library for versions other than
 * Office2016_2019_2021_365, and clears the current user's DisableAllAddins value. It throws if
 * none of the Excel type library keys exist.
 */
using System.Collections.Generic;
using System.Linq;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors;
using UiPath.Integration.OfficeExtensions.Properties;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal class ExcelInteropRepair : RepairOfficeInteropAction
    {
        public const string TypeLibRegistryKey = @"TypeLib\{00020813-0000-0000-C000-000000000046}";
        public const string Wow32TypeLibRegistryKey = @"WOW6432Node\TypeLib\{00020813-0000-0000-C000-000000000046}";
        public const string OfficeTypeLibKey = @"TypeLib\{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}";
        public const string Wow32OfficeTypeLibKey = @"WOW6432Node\TypeLib\{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}";
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Filled with the integer value of Version; a value of 16 gives
        /// Software\Microsoft\Office\16.0\Excel\Security under the current user.
        /// </summary>
        private const string DisableAddinsKeyTemplate = @"Software\Microsoft\Office\{0}.0\Excel\Security";
        private const string Skype2016SubKey = "2.8";
        public ExcelInteropRepair(OfficeAppInfo officeInfo, IRegistry registry, IEnvironmentBitnessService environmentBitnessService, ILoggerService loggerService) :
            base(officeInfo, registry, environmentBitnessService)
        {
            _loggerService = loggerService;
        }

        /// <summary>
        /// Example: TypeLibVersion 1.9 on x64 with subkeys 1.7 and 1.9 deletes 1.7, deletes
        /// 1.9\0\Win32, then creates 1.9\0\Win64 holding InstallPath.
        /// </summary>
        protected override void RepairTypeLibRegistryEntries(IRepairActionExecutor actionExecutor)
        {
            var typeLibKeys = GetKeys(TypeLibRegistryKey, Wow32TypeLibRegistryKey);
            bool isSomeTypeLibsRegKeyPresent = false;
            foreach (var typeLibRegistryKey in typeLibKeys)
            {
                // The write flag follows the executor, so executors that only record actions get
                // read-only keys.
                using (var typeLibKey = _registry.ClassesRoot.OpenSubKey(typeLibRegistryKey, actionExecutor.PerformsWriteOperations))
                {
                    if (typeLibKey == null)
                    {
                        continue;
                    }

                    // A missing key is skipped; the method throws below only when every candidate
                    // key is missing.
                    isSomeTypeLibsRegKeyPresent = true;
                    RemoveBadVersionRegistries(actionExecutor, typeLibKey, _officeInfo.TypeLibVersion);
                    DeleteUnusedBitnessEntries(actionExecutor, typeLibKey);
                    FixCurrentVersionSubFolder(actionExecutor, typeLibKey);
                }
            }

            if (!isSomeTypeLibsRegKeyPresent)
            {
                throw new RepairActionException(string.Format(Resources.InteropRepair_CannotFindTypeLibKeyTemplate, _officeInfo.AppType));
            }

            // These two steps run only after at least one type library key was handled.
            DeleteEmptySkypeForBusiness2016Key(actionExecutor);
            EnableAddins(actionExecutor);
        }

        private void EnableAddins(IRepairActionExecutor actionExecutor)
        {
            string key = string.Format(DisableAddinsKeyTemplate, (int)_officeInfo.Version);
            using var excelSecurityKey = _registry?.CurrentUser?.OpenSubKey(key, actionExecutor.PerformsWriteOperations);
            // Exact, case-sensitive match on the value name; a missing key or value leaves nothing
            // to do.
            var valueKey = excelSecurityKey?.GetValueNames()
                .FirstOrDefault(x => x == "DisableAllAddins");

            if (string.IsNullOrEmpty(valueKey))
            {
                return;
            }

            actionExecutor.DeleteValueAction(excelSecurityKey, "DisableAllAddins");
        }

        private void DeleteEmptySkypeForBusiness2016Key(IRepairActionExecutor actionExecutor)
        {
            // Only versions other than Office2016_2019_2021_365 get this cleanup.
            if (_officeInfo.Version == OfficeVersion.Office2016_2019_2021_365)
            {
                return;
            }

            var typeLibKeys = GetKeys(OfficeTypeLibKey, Wow32OfficeTypeLibKey);
            foreach (var typeLibKeyName in typeLibKeys)
            {
                using (var typeLibKey = _registry.ClassesRoot.OpenSubKey(typeLibKeyName, actionExecutor.PerformsWriteOperations))
                {
                    // Skips a missing type library key, or one with no subkey named by
                    // Skype2016SubKey.
                    if (typeLibKey?.GetSubKeyNames().FirstOrDefault(x => x == Skype2016SubKey) == null)
                    {
                        continue;
                    }

                    // Reopened by full path from the classes root so its subkey and value counts
                    // can be read.
                    using (var skype2016Key = _registry.ClassesRoot.OpenSubKey(typeLibKeyName + "\\" + Skype2016SubKey, actionExecutor.PerformsWriteOperations))
                    {
                        // Deleted only when it has no subkeys and no values; otherwise it is left
                        // in place and a warning is logged.
                        if (skype2016Key.SubKeyCount == 0 && skype2016Key.ValueCount == 0)
                        {
                            actionExecutor.DeleteSubTreeAction(typeLibKey, Skype2016SubKey);
                        }
                        else
                        {
                            _loggerService.TraceWarning(string.Format(Resources.ExcelRepair_Skype2016InstalledWarning, _officeInfo.Version));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always returns the default path first, and adds the WOW6432Node path only in a 64-bit
        /// environment.
        /// </summary>
        private IEnumerable<string> GetKeys(string defaultKey, string wow32Key)
        {
            var typeLibKeys = new List<string>()
            {
                defaultKey
            };

            if (_environmentBitnessService.Is64Bit)
            {
                typeLibKeys.Add(wow32Key);
            }

            return typeLibKeys;
        }
        
        private static void RemoveBadVersionRegistries(IRepairActionExecutor actionExecutor,
            IRegistryKey typeLibKey, string targetVersion)
        {
            var versions = typeLibKey.GetSubKeyNames();
            // Ordinal comparison, so any subkey whose name differs from the target in any way,
            // including case, is deleted.
            var noncompatibleVersions = versions.Where(x => x != targetVersion);

            foreach (string version in noncompatibleVersions)
            {
                actionExecutor.DeleteSubTreeAction(typeLibKey, version);
            }
        }

        private void DeleteUnusedBitnessEntries(IRepairActionExecutor actionExecutor, IRegistryKey typeLibKey)
        {
            // Looks under the kept version's \0 subkey; if that subkey is absent, nothing is
            // deleted.
            using (var typeLibVersionKey = typeLibKey.OpenSubKey(_officeInfo.TypeLibVersion + "\\0", actionExecutor.PerformsWriteOperations))
            {
                if (typeLibVersionKey != null)
                {
                    actionExecutor.DeleteSubTreeAction(typeLibVersionKey, BadOfficeBitnessSubFolder);
                }
            }
        }

        private void FixCurrentVersionSubFolder(IRepairActionExecutor actionExecutor,
            IRegistryKey typeLibKey)
        {
            var typeLibVersionBitnessKeyPath = _officeInfo.TypeLibVersion + "\\0";
            // Creates version\0\Win64 or version\0\Win32 to match the Office bitness, then sets
            // its default value to InstallPath.
            using (var typeLibVersionBitnessKey = actionExecutor.CreateKeyAction(typeLibKey, typeLibVersionBitnessKeyPath + "\\" + OfficeBitnessSubFolder))
            {
                actionExecutor.SetValueAction(typeLibVersionBitnessKey, string.Empty, _officeInfo.InstallPath);
            }
        }
    }
}
