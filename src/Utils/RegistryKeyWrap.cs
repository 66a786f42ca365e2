/*
 * Adapts a Microsoft.Win32.RegistryKey to IRegistryKey by forwarding each member to the wrapped
 * key. Members that yield another key wrap it in a new RegistryKeyWrap, and a null result stays
 * null so callers can detect a missing key. Each wrapper owns its key handle: disposing the
 * wrapper disposes the key, and each key returned from an open or create call is a separate handle
 * the caller must dispose.
 */
using System.Security.AccessControl;
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class RegistryKeyWrap : IRegistryKey
    {
        /// <summary>
        /// Set only through Initialize, which the constructor calls; if a null key is passed in,
        /// members that read the instance throw NullReferenceException.
        /// </summary>
        private RegistryKey _registryKeyInstance;

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the wrapped key whether or not disposing is true; the flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            RegistryKeyInstance.Dispose();
        }
        #endregion

        public RegistryKeyWrap(RegistryKey registryKey)
        {
            Initialize(registryKey);
        }

        /// <summary>
        /// Replaces the wrapped key without disposing the previous one, so the caller keeps
        /// ownership of any key swapped out.
        /// </summary>
        public void Initialize(RegistryKey registryKey)
        {
            _registryKeyInstance = registryKey;
        }

        public RegistryKey RegistryKeyInstance => _registryKeyInstance;

        /// <summary>
        /// Full path of the key including its hive root, e.g. HKEY_CURRENT_USER\Software; these
        /// properties read the live key on each access.
        /// </summary>
        public string Name => RegistryKeyInstance.Name;
        public int SubKeyCount => RegistryKeyInstance.SubKeyCount;
        public int ValueCount => RegistryKeyInstance.ValueCount;
        public RegistryView View => RegistryKeyInstance.View;

        /// <summary>
        /// Releases the handle as Dispose does; later calls through this wrapper act on a closed
        /// key.
        /// </summary>
        public void Close()
        {
            RegistryKeyInstance.Close();
        }

        /// <summary>
        /// Opens the subkey writable if it exists, otherwise creates it, and wraps the new handle.
        /// </summary>
        public IRegistryKey CreateSubKey(string subkey)
        {
            var registryKeyInstance = RegistryKeyInstance.CreateSubKey(subkey);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// permissionCheck decides whether the subkey inherits this key's access mode or is opened
        /// read-only or read-write.
        /// </summary>
        public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck)
        {
            var registryKeyInstance = RegistryKeyInstance.CreateSubKey(subkey, permissionCheck);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// options can request a volatile key that is not kept across restarts.
        /// </summary>
        public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions options)
        {
            var registryKeyInstance = RegistryKeyInstance.CreateSubKey(subkey, permissionCheck, options);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// Throws when the subkey is missing or has subkeys of its own; the overload with
        /// throwOnMissingSubKey false tolerates only the missing case.
        /// </summary>
        public void DeleteSubKey(string subkey)
        {
            RegistryKeyInstance.DeleteSubKey(subkey);
        }

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            RegistryKeyInstance.DeleteSubKey(subkey, throwOnMissingSubKey);
        }

        /// <summary>
        /// Removes the subkey together with all of its descendants.
        /// </summary>
        public void DeleteSubKeyTree(string subkey)
        {
            RegistryKeyInstance.DeleteSubKeyTree(subkey);
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
        {
            RegistryKeyInstance.DeleteSubKeyTree(subkey, throwOnMissingSubKey);
        }

        /// <summary>
        /// Throws ArgumentException when the value is missing, unless throwOnMissingValue is false
        /// in the overload below.
        /// </summary>
        public void DeleteValue(string name)
        {
            RegistryKeyInstance.DeleteValue(name);
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            RegistryKeyInstance.DeleteValue(name, throwOnMissingValue);
        }

        /// <summary>
        /// Forces pending changes to disk; without it the registry writes them on its own schedule.
        /// </summary>
        public void Flush()
        {
            RegistryKeyInstance.Flush();
        }

        public string[] GetSubKeyNames()
        {
            return RegistryKeyInstance.GetSubKeyNames();
        }

        /// <summary>
        /// Returns null when the value is missing; the defaultValue overloads return that value
        /// instead.
        /// </summary>
        public object GetValue(string name)
        {
            return RegistryKeyInstance.GetValue(name);
        }

        public object GetValue(string name, object defaultValue)
        {
            return RegistryKeyInstance.GetValue(name, defaultValue);
        }

        /// <summary>
        /// RegistryValueOptions.DoNotExpandEnvironmentNames reads expandable strings without
        /// substituting environment variables.
        /// </summary>
        public object GetValue(string name, object defaultValue, RegistryValueOptions options)
        {
            return RegistryKeyInstance.GetValue(name, defaultValue, options);
        }

        public RegistryValueKind GetValueKind(string name)
        {
            return RegistryKeyInstance.GetValueKind(name);
        }

        public string[] GetValueNames()
        {
            return RegistryKeyInstance.GetValueNames();
        }

        /// <summary>
        /// RegistryKey.OpenBaseKey is static, so this and both remote overloads ignore the wrapped
        /// key and work even when it is null.
        /// </summary>
        public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            var registryKeyInstance = RegistryKey.OpenBaseKey(hKey, view);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// Connects to the named machine's registry; a connection failure surfaces as an exception
        /// from RegistryKey.
        /// </summary>
        public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName)
        {
            var registryKeyInstance = RegistryKey.OpenRemoteBaseKey(hKey, machineName);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName, RegistryView view)
        {
            var registryKeyInstance = RegistryKey.OpenRemoteBaseKey(hKey, machineName, view);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// Opens read-only, so the returned wrapper cannot write.
        /// </summary>
        public IRegistryKey OpenSubKey(string name)
        {
            var registryKeyInstance = RegistryKeyInstance.OpenSubKey(name);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck)
        {
            var registryKeyInstance = RegistryKeyInstance.OpenSubKey(name, permissionCheck);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// writable true requests write access to the opened subkey.
        /// </summary>
        public IRegistryKey OpenSubKey(string name, bool writable)
        {
            var registryKeyInstance = RegistryKeyInstance.OpenSubKey(name, writable);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights)
        {
            var registryKeyInstance = RegistryKeyInstance.OpenSubKey(name, permissionCheck, rights);
            if (registryKeyInstance == null)
            {
                return null;
            }
            return new RegistryKeyWrap(registryKeyInstance);
        }

        /// <summary>
        /// The value kind is inferred from the .NET type, e.g. int becomes DWord and string becomes
        /// String.
        /// </summary>
        public void SetValue(string name, object value)
        {
            RegistryKeyInstance.SetValue(name, value);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            RegistryKeyInstance.SetValue(name, value, valueKind);
        }
    }
}
