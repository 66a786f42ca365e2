using System;
using System.Linq;
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// Helper/wrapper for the <see cref="Microsoft.Win32.Registry"/>.
    /// The class presents the registry hives as <see cref="RegistryKey"/> objects
    /// and lets you perform standard operations on registry hives and keys.
    /// </summary>
    internal class RegistryHelper
    {
        private readonly ILogWriter _logWriter;

        /// <summary>
        /// Every helper method writes a trace line before touching the registry, so a logger is
        /// required up front rather than checked on each call.
        /// </summary>
        public RegistryHelper(ILogWriter logWriter)
        {
            _logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
        }

        /// <summary>
        /// Checks whether the requested registry value exists
        /// </summary>
        /// <param name="registryKey">The registry key in which the value resides</param>
        /// <param name="valueName">The name of the registry value to be checked</param>
        /// <returns>True if the value exists; otherwise false</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryKey"/> is null</exception>
        public bool RegistryValueExists(IRegistryKey registryKey, string valueName)
        {
            if (registryKey == null)
            {
                throw new ArgumentNullException(nameof(registryKey));
            }
            _logWriter.Trace($"Check registry value exists {registryKey.Name} {valueName}");
            // Name matching here is the ordinal, case-sensitive comparison of Contains, so a value
            // whose name differs only in case counts as missing.
            return registryKey.GetValueNames().Contains(valueName);
        }

        /// <summary>
        /// Sets the requested value. If the value does not exists, it is created and set
        /// </summary>
        /// <param name="registryKey">The registry key in which the value resides</param>
        /// <param name="valueName">The name of the registry value to be set</param>
        /// <param name="value">The data to be stored in the value</param>
        /// <param name="propertyType">The <see cref="RegistryValueKind"/> for the value</param>
        /// <exception cref="ArgumentNullException">If <paramref name="registryKey"/> is null</exception>
        public void UpdateOrCreateRegistryValue(IRegistryKey registryKey, string valueName, object value,
            RegistryValueKind propertyType = RegistryValueKind.String)
        {
            if (registryKey == null)
            {
                throw new ArgumentNullException(nameof(registryKey));
            }
            // Both branches make the same SetValue call; the existence check only chooses which
            // trace line is written.
            if (!RegistryValueExists(registryKey, valueName))
            {
                _logWriter.Trace($"Add registry value {registryKey} {valueName} with value {value}");
                // SetValue both creates and overwrites, so the value kind passed replaces any kind
                // the value already had.
                registryKey.SetValue(valueName, value, propertyType);
            }
            else
            {
                _logWriter.Trace($"Update registry value {registryKey} {valueName} with value {value}");
                registryKey.SetValue(valueName, value, propertyType);
            }
        }
    }
}
