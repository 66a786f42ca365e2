/*
 * Runs a full repair from a configuration: first the registry repair for the configured apps, then
 * the Office Click-to-Run quick repair, but only when both an Office version and bitness are
 * given.
 */
using System;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{

    internal class RepairService : IRepairService
    {
        private readonly IRegistryRepairService _registryRepairService;
        private readonly IMicrosoftOfficeRepairService _msOfficeRepairService;     
        public RepairService(IRegistryRepairService registryRepairService, IMicrosoftOfficeRepairService msOfficeRepairService)
        {
            _registryRepairService = registryRepairService;
            _msOfficeRepairService = msOfficeRepairService;
        }

        public void Repair(Models.ApplyFixConfigurationModel configurationModel)
        {
            if (configurationModel == null)
            {
                throw new ArgumentNullException(nameof(configurationModel));
            }

            // This throws on failure, so the Office repair below is skipped when the registry
            // repair fails.
            _registryRepairService.ExecuteRepairActions(configurationModel.AppInfos);
            // Both values are nullable, and a configuration missing either one gets only the
            // registry repair.
            if (configurationModel.OfficeVersion != null && configurationModel.OfficeBitness != null)
            {
               _msOfficeRepairService.Repair((OfficeVersion)configurationModel.OfficeVersion, (OfficeBitness)configurationModel.OfficeBitness);
            }
        }
    }
}
