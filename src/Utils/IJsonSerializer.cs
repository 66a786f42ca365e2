/*
 * Converts objects to JSON text and back into a requested type.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal interface IJsonSerializer
    {
        string Serialize(object targetObject);

        T Deserialize<T>(string serializedObject);
    }
}
