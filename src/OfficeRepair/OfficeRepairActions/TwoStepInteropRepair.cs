/*
 * Repairs type library registration for apps whose type library id must first be read from an
 * interface key. Step one opens Interface\{InterfaceGuidKey}\TypeLib in the classes root, falling
 * back to WOW6432Node on 64-bit systems, and reads its default value as the type library id and
 * its Version value as the registered version. Step two visits TypeLib\{id} and
 * WOW6432Node\TypeLib\{id}, drops every version subkey except the registered one, removes the
 * wrong-bitness folder and points the right one at the OLB file beside the install path.
 * Subclasses supply only the interface GUID and the OLB file name.
 */
using System.Collections.Generic;
using System.Linq;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors;
using UiPath.Integration.OfficeExtensions.Properties;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal abstract class TwoStepInteropRepair : RepairOfficeInteropAction
    {
        private readonly ILoggerService _loggerService;
        internal static readonly string TypeLibPathTemplate = @"TypeLib\{0}";
        internal static readonly string Wow64TypeLibPathTemplate = @"WOW6432Node\TypeLib\{0}";
        internal static readonly string DefaultInterfaceTemplate = @"Interface\{0}\TypeLib";
        internal static readonly string SysWowInterfaceTemplate = @"WOW6432Node\Interface\{0}\TypeLib";
        /// <summary>
        /// Subclasses return the interface GUID in braces; it is used to find the type library id.
        /// </summary>
        internal abstract string InterfaceGuidKey { get; }
        /// <summary>
        /// File name of the type library, looked for in the folder of InstallPath.
        /// </summary>
        internal abstract string OlbName { get; }

        protected TwoStepInteropRepair(OfficeAppInfo officeInfo, IRegistry registry, IEnvironmentBitnessService environmentBitnessService, ILoggerService loggerService) :
            base(officeInfo, registry, environmentBitnessService)
        {
            _loggerService = loggerService;
        }

        protected override void RepairTypeLibRegistryEntries(IRepairActionExecutor actionExecutor)
        {
            // Throws before any action is taken when the interface key or its values are missing.
            var pathsAndVersion = GetTypeLibRegPaths(actionExecutor);
            IList<string> paths = pathsAndVersion.Paths;
            string registeredVersion = pathsAndVersion.Version;
            foreach (string path in paths)
            {
                using (var typeLibKey = _registry.ClassesRoot.OpenSubKey(path, actionExecutor.PerformsWriteOperations))
                {
                    // Missing paths are skipped without error, so the repair can end with no
                    // actions if neither TypeLib key exists.
                    if (typeLibKey == null)
                    {
                        continue;
                    }

                    // Subkey names are read once and shared by both steps, so the deletions do not
                    // change this list.
                    var versions = typeLibKey.GetSubKeyNames().ToList();
                    RemoveBadVersionRegistries(actionExecutor, versions, registeredVersion, typeLibKey);
                    FixCurrentVersionSubFolder(actionExecutor, versions, registeredVersion, typeLibKey);
                }
            }
        }

        /// <summary>
        /// Both TypeLib paths are returned whatever the system bitness is, unlike the Excel repair.
        /// </summary>
        private PathsAndVersion GetTypeLibRegPaths(IRepairActionExecutor actionExecutor)
        {
            using (var interfaceKey = GetInterfaceKey(actionExecutor))
            {
                if (interfaceKey == null)
                {
                    throw new RepairActionException(string.Format(Resources.InteropRepair_CannotFindTypeLibKeyTemplate, _officeInfo.AppType));
                }

                // Taken from https://msdn.microsoft.com/en-us/library/aa302340.aspx
                // For (PIA) assembly support, the key must have a default value that indicates the full path and name 
                // of the type library (.tlb) file used to marshal calls to that interface.
                object defaultValue = interfaceKey.GetValue(string.Empty);
                string registeredVersion = interfaceKey.GetValue("Version")?.ToString();
                
                // If either value is missing the registration cannot be followed, so the repair
                // stops with the same error as for a missing key.
                if (defaultValue == null || registeredVersion == null)
                {
                    throw new RepairActionException(string.Format(Resources.InteropRepair_CannotFindTypeLibKeyTemplate, _officeInfo.AppType));
                }

                // With a default value of {X}, this yields TypeLib\{X} and
                // WOW6432Node\TypeLib\{X}.
                var paths = new List<string>()
                {
                    string.Format(TypeLibPathTemplate, defaultValue),
                    string.Format(Wow64TypeLibPathTemplate, defaultValue)
                };

                return new PathsAndVersion()
                {
                    Paths = paths,
                    Version = registeredVersion
                };
            }
        }

        /// <summary>
        /// Returns null when the key exists in neither place; the caller owns and disposes the
        /// returned key.
        /// </summary>
        private IRegistryKey GetInterfaceKey(IRepairActionExecutor actionExecutor)
        {
            string interfaceKeyPath = string.Format(DefaultInterfaceTemplate, InterfaceGuidKey);
            var interfaceKey = _registry.ClassesRoot.OpenSubKey(interfaceKeyPath, actionExecutor.PerformsWriteOperations);

            // Search in SysWOW64 only in 64 bit environment and if we did not find subkey in 64 environment
            if (interfaceKey == null && _environmentBitnessService.Is64Bit)
            {
                string sysWowInterfaceKeyPath = string.Format(SysWowInterfaceTemplate, InterfaceGuidKey);
                var sysWowInterfaceKey = _registry.ClassesRoot.OpenSubKey(sysWowInterfaceKeyPath, actionExecutor.PerformsWriteOperations);
                // Logs an empty name when the fallback key is also missing.
                _loggerService.TraceInformation($"Searching under {sysWowInterfaceKey?.Name}");

                return sysWowInterfaceKey;
            }

            return interfaceKey;
        }
        
        private static void RemoveBadVersionRegistries(IRepairActionExecutor actionExecutor,
            IEnumerable<string> foundVersionSubfolderNames, string registeredVersion, IRegistryKey parentKey)
        {
            // Ordinal comparison; e.g. with registered version 8.7 and subkeys 8.5 and 8.7, only
            // 8.5 is deleted.
            var foldersToDelete = foundVersionSubfolderNames.Where(x => x != registeredVersion);

            foreach (var folderToDelete in foldersToDelete)
            {
                actionExecutor.DeleteSubTreeAction(parentKey, folderToDelete);
            }
        }

        private void FixCurrentVersionSubFolder(IRepairActionExecutor actionExecutor,
            IEnumerable<string> versions, string registeredVersion, IRegistryKey typeLib)
        {
            // It is better to handle SubKeyNames messed up cases
            // e.g. you might have duplicate names that differ in case.
            // Another thing you might do is create keys named 1.2, 1.2.0, 1.20, and 1.20.0, 
            // which will almost certainly fail lookup for all but the first.
            string currentVersionSubFolder = versions.FirstOrDefault(x => x == registeredVersion);

            // currentVersionSubFolder holds the registered version when a matching subkey exists,
            // and null otherwise.
            DeleteUnusedBitnessEntries(actionExecutor, typeLib, currentVersionSubFolder);

            // The key path is built from registeredVersion itself, so the value is written even
            // when no matching version subkey was found.
            SetOlbPathInCurrentBitness(actionExecutor, registeredVersion, typeLib);
        }

        private void SetOlbPathInCurrentBitness(IRepairActionExecutor actionExecutor, string registeredVersion, IRegistryKey typeLib)
        {
            // GetDirectoryName drops the last path segment, so an InstallPath of C:\App\app.exe
            // gives C:\App\ followed by OlbName.
            string olbLocation = System.IO.Path.GetDirectoryName(_officeInfo.InstallPath) + "\\" + OlbName;
            // E.g. version 8.7 on x64 gives 8.7\0\Win64.
            string keyPath = registeredVersion + "\\0\\" + OfficeBitnessSubFolder;
            using (var key = actionExecutor.CreateKeyAction(typeLib, keyPath))
            {
                actionExecutor.SetValueAction(key, string.Empty, olbLocation);
            }
        }

        private void DeleteUnusedBitnessEntries(IRepairActionExecutor actionExecutor, IRegistryKey typeLib, string currentVersionSubFolder)
        {
            using var currentVersionBitnessSubfolder = typeLib.OpenSubKey(currentVersionSubFolder + "\\0", actionExecutor.PerformsWriteOperations);
            // Removes the other-bitness folder under the current version's \0 key.
            actionExecutor.DeleteSubTreeAction(currentVersionBitnessSubfolder, BadOfficeBitnessSubFolder);
        }

        /// <summary>
        /// Carries the candidate TypeLib paths and the registered version out of
        /// GetTypeLibRegPaths.
        /// </summary>
        private class PathsAndVersion
        {
            public IList<string> Paths { get; set; }
            public string Version { get; set; }
        }
    }

    /// <summary>
    /// Word variant: only the interface GUID and the OLB file name differ from the shared two-step
    /// logic.
    /// </summary>
    internal class WordInteropRepair : TwoStepInteropRepair
    {
        internal override string InterfaceGuidKey => "{00020970-0000-0000-C000-000000000046}";
        internal override string OlbName => "MSWORD.OLB";

        public WordInteropRepair(OfficeAppInfo officeInfo, IRegistry registry, IEnvironmentBitnessService environmentBitnessService, ILoggerService loggerService) :
            base(officeInfo, registry, environmentBitnessService, loggerService)
        {
        }
    }
}
