/*
 * Converts objects to and from XML text with an XmlSerializer built for T. A null object
 * serializes to an empty string, and null or empty text deserializes to a freshly constructed T
 * rather than null, which is why T needs a parameterless constructor.
 */
using System.IO;
using System.Xml.Serialization;

namespace MiniBridge.Core.XML
{
    public static class XmlConvert
    {
        public static string SerializeObject<T>(T o)
        {
            if(o == null)
            {
                return string.Empty;
            }
            using (var stringwriter = new System.IO.StringWriter())
            {
                // The serializer is built from the static type T, not from the runtime type of o.
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stringwriter, o);
                return stringwriter.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml) where T:new()
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new T();
            }
            using (var stringReader = new StringReader(xml))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stringReader);
            }
        }
    }
}
