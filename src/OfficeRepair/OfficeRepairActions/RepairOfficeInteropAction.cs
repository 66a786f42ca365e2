/*
 * Base for per-app interop repairs: a subclass decides which registry changes to make and sends
 * them to an executor, and this class chooses the executor. GenerateScript runs the repair against
 * a script executor and returns .reg text plus the keys it touches. GetUserFriendlySteps runs it
 * against a text executor and returns readable lines. Every run uses a new executor and reads the
 * registry again.
 */
using System.Collections.Generic;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions.ActionExecutors;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal abstract class RepairOfficeInteropAction
    {
        protected readonly OfficeAppInfo _officeInfo;
        protected readonly IRegistry _registry;
        protected readonly IEnvironmentBitnessService _environmentBitnessService;

        /// <summary>
        /// x64 maps to Win64 and any other bitness maps to Win32; the bad folder is always the
        /// opposite one.
        /// </summary>
        protected string OfficeBitnessSubFolder => _officeInfo.Bitness == OfficeBitness.x64 ? "Win64" : "Win32";
        protected string BadOfficeBitnessSubFolder => _officeInfo.Bitness == OfficeBitness.x64 ? "Win32" : "Win64";

        protected RepairOfficeInteropAction(OfficeAppInfo officeInfo, IRegistry registry, IEnvironmentBitnessService environmentBitnessService)
        {
            _officeInfo = officeInfo;
            _registry = registry;
            _environmentBitnessService = environmentBitnessService;
        }

        public string GenerateScript()
        {
            // Discards the affected-key list.
            return GenerateScript(out _);
        }

        public string GenerateScript(out IEnumerable<string> affectedKeys)
        {
            var executor = new GenerateScriptActionExecutor();
            ExecuteForExecutor(executor);
            // The key set can be read before or after GetSteps, because GetSteps clears only the
            // script text.
            affectedKeys = executor.AffectedKeys;
            return executor.GetSteps();
        }

        public IEnumerable<string> GetUserFriendlySteps()
        {
            var executor = new TextActionExecutor();
            ExecuteForExecutor(executor);
            return executor.Messages;
        }

        private void ExecuteForExecutor(IRepairActionExecutor actionExecutor)
        {
            // Start and End wrap the subclass work in this order, so an executor can reset or
            // finish once per app.
            actionExecutor.StartExecutionAction(_officeInfo.AppType);
            RepairTypeLibRegistryEntries(actionExecutor);
            actionExecutor.EndExecutionAction(_officeInfo.AppType);
        }

        protected abstract void RepairTypeLibRegistryEntries(IRepairActionExecutor actionExecutor);
    }
}
