/*
 * Writes a fix configuration model to a file path and reads one back.
 */
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IConfigurationLoaderService
    {
        void Persist(ApplyFixConfigurationModel configurationModel, string filePath);
        ApplyFixConfigurationModel Load(string filePath);
    }
}
