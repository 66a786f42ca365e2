/*
 * Generic JSON conversion: serialize any value to text and back to a type.
 */
namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IJsonSerializerService
    {
        string Serialize<T>(T obj);
        T Deserialize<T>(string input);
    }
}
