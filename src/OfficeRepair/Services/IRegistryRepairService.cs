/*
 * Runs registry repair actions for the given Office application infos.
 */
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IRegistryRepairService
    {
        void ExecuteRepairActions(IEnumerable<OfficeAppInfo> appInfos);
    }
}
