/*
 * Saves and loads an ApplyFixConfigurationModel as JSON at a path the caller gives, so a model
 * written by Persist can be read back by Load.
 */
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class ConfigurationLoaderService : IConfigurationLoaderService
    {
        private readonly IJsonSerializerService _jsonSerializerService;
        private readonly IFileSystemService _fileSystemService;

        public ConfigurationLoaderService(IJsonSerializerService jsonSerializerService, IFileSystemService fileSystemService)
        {
            _jsonSerializerService = jsonSerializerService;
            _fileSystemService = fileSystemService;
        }

        public void Persist(ApplyFixConfigurationModel configurationModel, string filePath)
        {
            var output = _jsonSerializerService.Serialize(configurationModel);
            _fileSystemService.WriteToFile(filePath, output);
        }

        /// <summary>
        /// With the services in this document, an unreadable file gives empty text and bad JSON
        /// gives a logged default, so Load returns null instead of throwing.
        /// </summary>
        public ApplyFixConfigurationModel Load(string filePath)
        {
            var content = _fileSystemService.ReadAllText(filePath);
            return _jsonSerializerService.Deserialize<ApplyFixConfigurationModel>(content);
        }
    }
}
