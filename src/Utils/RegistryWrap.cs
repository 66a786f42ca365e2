/*
 * Exposes the registry hives and the static Registry value calls through IRegistry. Each hive
 * property wraps its RegistryKey in a new RegistryKeyWrap, or returns null if the hive key is
 * null. The value methods forward to Registry's static calls, which take a full key path beginning
 * with a hive name.
 */
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.Utils;

/// <summary>
/// An implementation of the <see cref="IRegistry"/> interface
/// </summary>
class RegistryWrap : IRegistry
{
    public IRegistryKey ClassesRoot
    {
        get
        {
            // A new wrapper is made on every get, so two reads of the same hive give distinct
            // wrapper objects.
            var reg = Registry.ClassesRoot;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }
    public IRegistryKey CurrentConfig {
        get
        {
            var reg = Registry.CurrentConfig;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }
    public IRegistryKey CurrentUser {
        get
        {
            var reg = Registry.CurrentUser;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }

    public IRegistryKey LocalMachine {
        get
        {
            var reg = Registry.LocalMachine;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }
    public IRegistryKey PerformanceData {
        get
        {
            var reg = Registry.PerformanceData;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }
    public IRegistryKey Users {
        get
        {
            var reg = Registry.Users;
            if (reg == null)
                return null;
            return new RegistryKeyWrap(reg);
        }
    }

    /// <summary>
    /// Returns defaultValue when the value is missing, but null when the key itself does not exist.
    /// </summary>
    public object GetValue(string keyName, string valueName, object defaultValue)
    {
        return Registry.GetValue(keyName, valueName, defaultValue);
    }

    /// <summary>
    /// Registry.SetValue creates the key if it is missing; this overload infers the value kind from
    /// the object's type.
    /// </summary>
    public void SetValue(string keyName, string valueName, object value)
    {
        Registry.SetValue(keyName, valueName, value);
    }

    public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
    {
        Registry.SetValue(keyName, valueName, value, valueKind);
    }
}
