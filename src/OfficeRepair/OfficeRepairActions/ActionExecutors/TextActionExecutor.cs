/*
 * Describes each repair action as a readable sentence, without changing the registry, so the
 * planned steps can be shown to a user.
 */
using System.Collections.Generic;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors
{
    /// <summary>
    /// Collects one readable line per action; null keys print as empty paths, except in
    /// DeleteValueAction.
    /// </summary>
    internal class TextActionExecutor : IRepairActionExecutor
    {
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// Exposes the live list, so a later StartExecutionAction also empties what callers already
        /// hold.
        /// </summary>
        public IEnumerable<string> Messages => _messages;

        /// <summary>
        /// False keeps callers opening keys read-only.
        /// </summary>
        public bool PerformsWriteOperations => false;

        public IRegistryKey CreateKeyAction(IRegistryKey registryKey, string keyName)
        {
            AddMessage($"Creating registry key: {registryKey?.GetFullKeyName(keyName)}");
            // Returns a dummy that carries the full path, so the following SetValueAction can
            // print it.
            return new DummyRegistryKey(registryKey?.GetFullKeyName(keyName));
        }

        public void DeleteSubTreeAction(IRegistryKey registryKey, string keyToDelete, bool throwOnMissingKey = false)
        {
            AddMessage($"Deleting registry key: {registryKey?.GetFullKeyName(keyToDelete)}");
        }

        public void SetValueAction(IRegistryKey registryKey, string keyName, string value)
        {
            AddMessage($"Setting registry value for key: {registryKey?.GetFullKeyName(keyName)} to {value}");
        }

        public void DeleteValueAction(IRegistryKey parentKey, string valueToDelete)
        {
            AddMessage($"Deleting registry value {valueToDelete} stored under {parentKey.Name}");
        }

        public void StartExecutionAction(OfficeAppType currentAppType)
        {
            // Each run starts with an empty list, so messages from earlier runs do not mix in.
            _messages.Clear();
        }

        public void EndExecutionAction(OfficeAppType currentAppType)
        {
        }

        private void AddMessage(string message)
        {
            _messages.Add(message);
        }
    }
}
