/*
 * Converts objects to and from JSON with DataContractJsonSerializer. Serialize uses the object's
 * runtime type, so members of a derived type are written too; Deserialize uses T. Deserialize
 * never throws: any failure is logged and turned into default, which is null for reference types.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class JsonSerializerService : IJsonSerializerService
    {
        private readonly ILoggerService _logger;

        public JsonSerializerService(ILoggerService logger)
        {
            _logger = logger;
        }

        public string Serialize<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The reader wraps the same stream; disposing both is fine because MemoryStream
            // tolerates a second dispose.
            using (var memoryStream = new MemoryStream())
            using (var reader = new StreamReader(memoryStream))
            {
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(memoryStream, obj);
                // Rewinds after writing, otherwise the reader would start at the end and return an
                // empty string.
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public T Deserialize<T>(string input)
        {
            try
            {
                using (Stream inputStream = new MemoryStream())
                {
                    // The text is encoded as UTF-8 bytes, the encoding DataContractJsonSerializer
                    // reads by default.
                    byte[] inputAsBytes = Encoding.UTF8.GetBytes(input);
                    inputStream.Write(inputAsBytes, 0, inputAsBytes.Length);
                    inputStream.Position = 0;
                    var deserializer = new DataContractJsonSerializer(typeof(T));
                    return (T)deserializer.ReadObject(inputStream);
                }
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex.Message);
                // Callers such as ListBackups filter out this null, so a bad input is skipped
                // rather than fatal.
                return default;
            }
        }
    }
}
