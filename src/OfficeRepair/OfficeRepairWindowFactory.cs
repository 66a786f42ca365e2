/*
 * Builds a new OfficeRepairWindow on each call, passing the given log writer into it.
 */
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    internal class OfficeRepairWindowFactory : IOfficeRepairWindowFactory
    {
        public IOfficeRepairWindow Create(ILogWriter logWriter)
        {
            return new OfficeRepairWindow(logWriter);
        }
    }
}
