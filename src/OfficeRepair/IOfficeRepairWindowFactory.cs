/*
 * Builds a repair window that is given the supplied log writer.
 */
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    internal interface IOfficeRepairWindowFactory
    {
        IOfficeRepairWindow Create(ILogWriter logWriter);
    }
}
