/*
 * Implements IRegistryKey with no registry behind it: only Name is stored, every lookup or open
 * returns null, every write, delete, flush and close does nothing, and the counts and view read as
 * their default values. A caller that treats null as a missing key sees an empty key with no
 * subkeys or values.
 */
using System.Security.AccessControl;
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    public class DummyRegistryKey : IRegistryKey
    {
        /// <summary>
        /// The name is the only state, so GetFullKeyName still works on this key.
        /// </summary>
        public DummyRegistryKey(string name)
        {
            Name = name;
        }

        public void Dispose()
        {
        }

        public string Name { get; }
        /// <summary>
        /// Never assigned, so it is always null.
        /// </summary>
        public RegistryKey RegistryKeyInstance { get; }
        /// <summary>
        /// Never assigned, so both counts read 0.
        /// </summary>
        public int SubKeyCount { get; }
        public int ValueCount { get; }
        public RegistryView View { get; }

        /// <summary>
        /// Ignores the key passed in, so the instance stays detached from any real registry key.
        /// </summary>
        public void Initialize(RegistryKey registryKey)
        {
        }

        public void Close()
        {
        }
        
        /// <summary>
        /// Each CreateSubKey overload returns null instead of a key, so callers must check for null
        /// before writing through the result.
        /// </summary>
        public IRegistryKey CreateSubKey(string subkey)
        {
            return null;
        }

        public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck)
        {
            return null;
        }

        public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions options)
        {
            return null;
        }

        public void DeleteSubKey(string subkey)
        {
        }

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
        }

        public void DeleteSubKeyTree(string subkey)
        {
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
        {
        }

        public void DeleteValue(string name)
        {
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
        }

        public void Flush()
        {
        }

        public string[] GetSubKeyNames()
        {
            // Null rather than an empty array, so enumerating the result without a check throws.
            return null;
        }

        public object GetValue(string name)
        {
            return null;
        }

        public object GetValue(string name, object defaultValue)
        {
            // Ignores defaultValue and returns null.
            return null;
        }

        public object GetValue(string name, object defaultValue, RegistryValueOptions options)
        {
            return null;
        }

        public RegistryValueKind GetValueKind(string name)
        {
            // default(RegistryValueKind), the enum's zero value.
            return default;
        }

        public string[] GetValueNames()
        {
            return null;
        }

        public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            // Base and remote keys also come back null, so no call here reaches a real hive.
            return null;
        }

        public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName)
        {
            return null;
        }

        public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName, RegistryView view)
        {
            return null;
        }

        public IRegistryKey OpenSubKey(string name)
        {
            return null;
        }

        public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck)
        {
            return null;
        }

        public IRegistryKey OpenSubKey(string name, bool writable)
        {
            return null;
        }

        public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights)
        {
            return null;
        }

        public void SetValue(string name, object value)
        {
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
        }
    }
}
