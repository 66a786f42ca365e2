/*
 * Repair window abstraction, shown modally, returning a nullable result.
 */
namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    internal interface IOfficeRepairWindow
    {
        bool? ShowDialog();
    }
}
