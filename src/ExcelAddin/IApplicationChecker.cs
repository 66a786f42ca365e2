/*
 * Tells whether an application with a display name is installed; Execute refuses reinstalling.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal interface IApplicationChecker
    {
        bool IsApplicationInstalled(string applicationDisplayName);
    }
}
