/*
 * For an Office version and bitness, produces the repair command text or runs the repair.
 */
namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IMicrosoftOfficeRepairService
    {
        string GenerateCommand(OfficeVersion officeVersion, OfficeBitness bitness);

        void Repair(OfficeVersion officeVersion, OfficeBitness bitness);
    }
}
