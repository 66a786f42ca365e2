/*
 * Applies a repair described by a fix configuration model.
 */
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IRepairService
    {
        void Repair(ApplyFixConfigurationModel configurationModel);
    }
}
