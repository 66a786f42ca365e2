/*
 * Office versions stored as their well-known major version numbers, with display text taken from
 * resources. No value 13 exists, so 2010 is 14 and 2013 is 15.
 */
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    internal enum OfficeVersion
    {
        [LocalizedDescription("Office2003", typeof(Properties.Resources))]
        Office2003 = 11,
        [LocalizedDescription("Office2007", typeof(Properties.Resources))]
        Office2007 = 12,
        [LocalizedDescription("Office2010", typeof(Properties.Resources))]
        Office2010 = 14,
        [LocalizedDescription("Office2013", typeof(Properties.Resources))]
        Office2013 = 15,
        /// <summary>
        /// One value, 16, covers 2016, 2019, 2021 and 365, so this enum cannot tell those releases
        /// apart.
        /// </summary>
        [LocalizedDescription("Office2016_2019_2021_365", typeof(Properties.Resources))]
        Office2016_2019_2021_365 = 16
    }
}
