/*
 * Converts objects to and from XML with XmlSerializer, either in memory as an XElement or through
 * a file. ToXmlString builds on ToXElement, while the file methods work on their own, and each
 * call creates a new XmlSerializer for typeof(T).
 */
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Norrano.Xml
{
    #region Extended Methods
    public static class XmlGenerater
    {
        /// <summary>
        /// The serializer is built for T, not for obj's runtime type, so obj must be serializable
        /// as a T.
        /// </summary>
        static public XElement ToXElement<T>(this object obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (TextWriter streamWriter = new StreamWriter(memoryStream))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    xmlSerializer.Serialize(streamWriter, obj);
                    // StreamWriter writes UTF-8 by default, so the buffer is decoded as UTF-8
                    // before it is parsed.
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray()));
                }
            }
        }

        static public T FromXElement<T>(this XElement xElement)
        {
            // The element's text is encoded again as UTF-8 bytes so XmlSerializer can read it from
            // a stream.
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xElement.ToString())))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(memoryStream);
            }
        }
        /// <summary>
        /// The XML text XmlSerializer writes for obj.
        /// </summary>
        public static string ToXmlString<T>(T obj)
        {
            return obj.ToXElement<T>().ToString();
        }

        public static void SerializeObjectToXML<T>(T item, string FilePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            // StreamWriter creates the file, or overwrites one that already exists.
            using (StreamWriter writer = new StreamWriter(FilePath))
            {
                serializer.Serialize(writer, item);
            }
        }

        public static T SerializeObjectFromXML<T>(string FilePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StreamReader reader = new StreamReader(FilePath))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
    #endregion //Extended Methods
}
