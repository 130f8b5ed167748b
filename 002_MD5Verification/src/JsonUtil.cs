/*
 * Generic helpers that convert between UTF-8 JSON text and DataContract-annotated objects,
 * creating a new DataContractJsonSerializer for each call.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace MD5Verification
{
    public static class JsonUtil
    {
        
        public static T Deserialize<T>(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            // Throws if the JSON is malformed or a member marked IsRequired is missing.
            return (T)serializer.ReadObject(stream);
        }


        public static string Serialize<T>(T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
