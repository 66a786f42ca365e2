using System;
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// One registry key; opening or creating a subkey gives null when there is none.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        string Name { get; }
        int SubKeyCount { get; }
        int ValueCount { get; }

        IRegistryKey CreateSubKey(string subkey);
        void DeleteSubKeyTree(string subkey);
        void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey);
        string[] GetSubKeyNames();
        object GetValue(string name);
        string[] GetValueNames();
        IRegistryKey OpenSubKey(string name);
        IRegistryKey OpenSubKey(string name, bool writable);
        void SetValue(string name, object value, RegistryValueKind valueKind);
    }
}
