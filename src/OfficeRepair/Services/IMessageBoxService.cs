/*
 * Save-file dialog; the nullable result reports the choice, the out parameter the path.
 */
namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IMessageBoxService
    {
        bool? SaveFileDialog(string filter, string defaultExtension, bool addExtension, string fileName, out string savedFileName);
    }
}
