using System;
using System.Collections.Generic;
using System.Linq;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    /// <summary>
    /// Reg export can only backup an existing key, leaf node if you will (e.g. HKLM\Software\MyKey\Child1\Child2)
    /// Paths identified during the repair will be only leaf nodes (e.g. HKLM\Software\MyKey\Child1\Child2\FieldX)
    /// Using the reg export we can only backup the parent of the leaf (e.g. HKLM\Software\MyKey\Child1\Child2)
    /// 
    /// Reg export also exports all the children of a key, so the set of keys to export is reduced:
    /// a parent path already covered by a less specific path in the set is not added,
    /// otherwise a more specific path in the set is replaced by the new, less specific one.
    /// </summary>
    internal static class KeyPathHelper
    {
        /// <summary>
        /// Turns affected value paths into the smallest set of parent keys that reg export can
        /// save.
        /// </summary>
        public static IEnumerable<string> GetPathsToBackup(this IEnumerable<string> affectedKeys)
        {
            var distinctKeyPathsAsHiveRoot = new HashSet<string>();

            foreach (var affectedKeyPath in affectedKeys)
            {
                var oneLevelUpPath = GetOneLevelUpPath(affectedKeyPath);
                // A path covers another only when it is the same key or one of its parents, so a
                // sibling that merely shares its text prefix is not treated as related.
                var lessSpecificPath = distinctKeyPathsAsHiveRoot.FirstOrDefault(x => oneLevelUpPath == x || oneLevelUpPath.StartsWith(x + "\\"));
                // if a less specific path is not containing this leaf's parent, 
                // we need to remove the more specific path in set and add a new less specific with less granularity
                if (lessSpecificPath == null)
                {
                    // At most one more specific entry is removed per new path; others under it
                    // stay in the set.
                    var moreSpecificPath = distinctKeyPathsAsHiveRoot.FirstOrDefault(x => x.StartsWith(oneLevelUpPath + "\\"));
                    if (moreSpecificPath != null)
                    {
                        distinctKeyPathsAsHiveRoot.Remove(moreSpecificPath);
                    }

                    distinctKeyPathsAsHiveRoot.Add(oneLevelUpPath);
                }
            }

            return distinctKeyPathsAsHiveRoot;
        }

        private static string GetOneLevelUpPath(string affectedKey)
        {
            // Trimming first means a trailing backslash does not count as the last separator.
            var lastPathIndex = affectedKey.Trim(new[] { ' ', '\\' }).LastIndexOf('\\');
            // A path with no backslash gives index -1, and Substring then throws.
            return affectedKey.Substring(0, lastPathIndex);
        }
    }
}
