/*
 * Joins a key's full Name and a child name with a backslash, without checking that the child
 * exists.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal static class RegistryKeyExtensions
    {
        public static string GetFullKeyName(this IRegistryKey folderKey, string keyName)
        {
            return folderKey.Name + @"\" + keyName;
        }
    }
}
