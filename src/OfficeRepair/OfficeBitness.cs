/*
 * Office bitness choices. Each value's display text comes from the resource named in its
 * LocalizedDescription attribute.
 */
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    public enum OfficeBitness
    {
        [LocalizedDescription("x86", typeof(Properties.Resources))]
        x86,
        [LocalizedDescription("x64", typeof(Properties.Resources))]
        x64
    }
}
