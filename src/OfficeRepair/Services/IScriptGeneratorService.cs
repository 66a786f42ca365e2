using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IScriptGeneratorService
    {
        /// <summary>
        /// Returns the registry keys that the written .reg file changes.
        /// </summary>
        IEnumerable<string> GenerateRegFile(IEnumerable<OfficeAppInfo> appInfos, string fileName);
        IEnumerable<string> GetUserFriendlyStepsFor(OfficeAppInfo appInfo);
    }
}
