// Stand-in for the maker's shared library: XML (de)serialization of models with XmlSerializer.
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welrizo.Common.Serialization
{
    public static class Serializer
    {
        public static T XmlStringToObject<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string ObjectToXmlString(object value)
        {
            StringWriter writer = new StringWriter();

            // No declaration: the text is written to files in encodings other than the string's.
            using (XmlWriter xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                new XmlSerializer(value.GetType()).Serialize(xmlWriter, value);
            }

            return writer.ToString();
        }
    }
}
