/*
 * Converts objects to and from JSON with DataContractJsonSerializer over in-memory streams, so the
 * output keys follow DataMember names such as those on ToolResponse.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class JsonSerializer : IJsonSerializer
    {
        public T Deserialize<T>(string serializedObject)
        {
            using (Stream stream = new MemoryStream())
            {
                var data = Encoding.UTF8.GetBytes(serializedObject);
                stream.Write(data, 0, data.Length);
                // Rewinds after writing so ReadObject starts from the first byte.
                stream.Position = 0;
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }

        public string Serialize(object targetObject)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }

            using (var stream = new MemoryStream())
            using (var reader = new StreamReader(stream))
            {
                // Uses the runtime type, so a subclass is written with its own members.
                var ser = new DataContractJsonSerializer(targetObject.GetType());
                ser.WriteObject(stream, targetObject);
                // Without the rewind the reader would start at the end and return an empty string.
                stream.Position = 0;

                return reader.ReadToEnd();
            }
        }
    }
}
