/*
 * Converts between objects and JSON text with DataContractJsonSerializer, using UTF-8 bytes in
 * memory streams in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EvmeRen.Util
{
    public static class JsonUtil
    {
        public static T Deserialize<T>(string json)
        {
            var serial = new DataContractJsonSerializer(typeof(T));
            var ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            return (T)serial.ReadObject(ms);
        }

        public static string Serialize<T>(T obj)
        {
            var serial = new DataContractJsonSerializer(typeof(T));
            var ms = new MemoryStream();
            serial.WriteObject(ms, obj);
            // ToArray copies every written byte regardless of the stream's position, so no rewind
            // is needed after WriteObject.
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
