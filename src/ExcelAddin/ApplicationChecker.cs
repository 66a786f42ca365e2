/*
 * Decides whether an application with a given display name is installed by scanning the
 * per-application entries under the Windows Uninstall registry keys. IsApplicationInstalled tries
 * the current-user key, then the local-machine key, and finally the local-machine Wow6432Node key,
 * stopping at the first match. The Wow6432Node key is searched only on a 64-bit environment.
 * IsInstalledUnder performs the scan for one root and path.
 */
using System;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal class ApplicationChecker : IApplicationChecker
    {
        private readonly IRegistry _registry;
        private readonly IEnvironmentBitnessService _environmentBitnessService;

        const string InstalledAppPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        const string LocalMachine6432InstalledAppPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        const string DisplayNameKey = "DisplayName";

        public ApplicationChecker(IRegistry registry, IEnvironmentBitnessService environmentBitnessService)
        {
            _registry = registry;
            _environmentBitnessService = environmentBitnessService;
        }

        public bool IsApplicationInstalled(string applicationDisplayName)
        {
            if (IsInstalledUnder(_registry.CurrentUser, InstalledAppPath, applicationDisplayName) ||
                IsInstalledUnder(_registry.LocalMachine, InstalledAppPath, applicationDisplayName))
                return true;

            // The Wow6432Node view holds 32-bit registrations on 64-bit Windows, so it is searched
            // only when the bitness service reports 64-bit.
            return _environmentBitnessService.Is64Bit &&
                   IsInstalledUnder(_registry.LocalMachine, LocalMachine6432InstalledAppPath, applicationDisplayName);
        }

        /// <summary>
        /// Check if an application is installed under the specified registry key
        /// </summary>
        /// <param name="registryKey"></param>
        /// <param name="path"></param>
        /// <param name="expectedDisplayName"></param>
        /// <returns></returns>
        private static bool IsInstalledUnder(IRegistryKey registryKey, string path, string expectedDisplayName)
        {
            using (var uninstallKey = registryKey.OpenSubKey(path))
            {
                // A missing Uninstall key means nothing is registered under this root, so the
                // answer for this root is false rather than an error.
                if (uninstallKey == null)
                    return false;

                foreach (var subkeyName in uninstallKey.GetSubKeyNames())
                {
                    using (var subkey = uninstallKey.OpenSubKey(subkeyName))
                    {
                        // A subkey that cannot be opened, or that has no DisplayName, yields null,
                        // and null never equals the expected name. expectedDisplayName itself must
                        // not be null, or Equals throws.
                        var displayName = subkey?.GetValue(DisplayNameKey)?.ToString();
                        if (expectedDisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
