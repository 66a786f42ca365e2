using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IScriptGeneratorService
    {
        /// <summary>
        /// Returns the lines written to the .reg file.
        /// </summary>
        IEnumerable<string> GenerateRegFile(IEnumerable<OfficeAppInfo> appInfos, string fileName);
        IEnumerable<string> GetUserFriendlyStepsFor(OfficeAppInfo appInfo);
    }
}
