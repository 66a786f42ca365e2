/*
 * Records repair actions as .reg file text instead of touching the registry, and collects every
 * key path each action names. Deletions become [-key] blocks and value removals become a [key]
 * header plus "name"=-. A created key becomes a [key] header that the following SetValueAction
 * fills with a default-value line, so callers must call CreateKeyAction and then SetValueAction,
 * in that order. GetSteps hands back the text and empties the buffer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors
{
    internal class GenerateScriptActionExecutor : IRepairActionExecutor
    {
        private readonly StringBuilder _scriptBuilder = new StringBuilder();
        /// <summary>
        /// A set, so a key touched by several actions is reported only once.
        /// </summary>
        private readonly HashSet<string> _affectedKeys = new HashSet<string>();
        public IEnumerable<string> AffectedKeys => _affectedKeys.AsEnumerable();

        /// <summary>
        /// False makes callers open registry keys read-only while the script is built.
        /// </summary>
        public bool PerformsWriteOperations => false;

        public void StartExecutionAction(OfficeAppType currentAppType)
        {
        }

        public void EndExecutionAction(OfficeAppType currentAppType)
        {
        }

        public void DeleteSubTreeAction(IRegistryKey registryKey, string keyToDelete, bool throwOnMissingKey = false)
        {
            if (registryKey == null)
            {
                return;
            }
            string fullKeyPath = registryKey.GetFullKeyName(keyToDelete);
            // The leading minus in a .reg header removes the whole key and all its subkeys.
            _scriptBuilder.AppendLine($"[-{fullKeyPath}]");
            _scriptBuilder.AppendLine();

            _affectedKeys.Add(fullKeyPath);
        }

        public void DeleteValueAction(IRegistryKey parentKey, string valueToDelete)
        {
            if (parentKey == null)
            {
                return;
            }
            _scriptBuilder.AppendLine($"[{parentKey.Name}]");
            _scriptBuilder.AppendLine($"\"{valueToDelete}\"=-");
            _scriptBuilder.AppendLine();

            _affectedKeys.Add(parentKey.Name);
        }

        public IRegistryKey CreateKeyAction(IRegistryKey registryKey, string keyName)
        {
            if (registryKey == null)
            {
                return null;
            }

            string fullKeyPath = registryKey.GetFullKeyName(keyName);
            _scriptBuilder.AppendLine($"[{fullKeyPath}]");
            _affectedKeys.Add(fullKeyPath);
            
            // No real key exists yet; the dummy carries the path so that later calls can name it.
            return new DummyRegistryKey(fullKeyPath);
        }

        /// <summary>
        /// Always writes the default value (@) under the header emitted just before; keyName only
        /// feeds the affected-key path. E.g. C:\App\a.exe is written as @="C:\\App\\a.exe".
        /// </summary>
        public void SetValueAction(IRegistryKey registryKey, string keyName, string value)
        {
            // In .reg files '\' use '\\' as control character to escape and treat '\' as usual string symbol
            _scriptBuilder.AppendLine($"@=\"{value?.Replace(@"\", @"\\")}\"");
            _scriptBuilder.AppendLine();
            string fullKeyPath = registryKey?.GetFullKeyName(keyName);
            _affectedKeys.Add(fullKeyPath);
        }

        public string GetSteps()
        {
            string steps = _scriptBuilder.ToString();
            // Clearing means a second call returns an empty string.
            _scriptBuilder.Clear();
            return steps;
        }
    }
}
