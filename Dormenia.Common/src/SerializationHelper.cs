using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dormenia.Common
{
    /// <summary>
    /// Turns an object into the XML text the stored procedures take as one parameter, through
    /// XmlSerializer (so the entities' XmlAttribute names apply).
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Writes the object without the XML declaration and without namespace declarations.
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    serializer.Serialize(writer, obj, ns);
                }
                return sw.ToString();
            }
        }

        public static string SerializeToXml<T>(T obj)
        {
            return Serialize(obj);
        }
    }
}
