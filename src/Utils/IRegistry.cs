namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// The registry hives and the path-based value lookup, so the code can be tested through a
    /// fake registry.
    /// </summary>
    internal interface IRegistry
    {
        IRegistryKey ClassesRoot { get; }
        IRegistryKey CurrentUser { get; }
        IRegistryKey LocalMachine { get; }

        /// <summary>
        /// Takes a full key name starting with the hive.
        /// </summary>
        object GetValue(string keyName, string valueName, object defaultValue);
    }
}
