/*
 * Registry repair steps for each Office application: deleting a subtree or a value, creating a key
 * and setting a value. Separate start and end actions take the current application type.
 */
using Microsoft.Win32;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors
{
    using UiPath.Integration.OfficeExtensions.Utils;

    internal interface IRepairActionExecutor
    {
        bool PerformsWriteOperations { get; }

        void StartExecutionAction(OfficeAppType currentAppType);
        void EndExecutionAction(OfficeAppType currentAppType);
        /// <summary>
        /// throwOnMissingKey defaults to false when a caller omits it.
        /// </summary>
        void DeleteSubTreeAction(IRegistryKey registryKey, string keyToDelete, bool throwOnMissingKey = false);
        /// <summary>
        /// Returns the new key as IRegistryKey, so later actions can use it as their target.
        /// </summary>
        IRegistryKey CreateKeyAction(IRegistryKey registryKey, string keyName);
        void SetValueAction(IRegistryKey registryKey, string keyName, string value);
        /// <summary>
        /// Removes the value valueToDelete stored under parentKey.
        /// </summary>
        void DeleteValueAction(IRegistryKey parentKey, string valueToDelete);
    }
}
