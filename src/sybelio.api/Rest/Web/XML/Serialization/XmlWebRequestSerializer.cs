using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace sybelio.api.Rest.Web.XML.Serialization
{
    /// <summary>
    /// Reads the XML replies of HttpWebRequestXML: into a typed object through XmlSerializer, or,
    /// untyped, into the parsed element tree.
    /// </summary>
    public static class XmlWebRequestSerializer
    {
        /// <summary>
        /// Gives the root XElement of the reply.
        /// </summary>
        public static object DeserializeObject(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// The root element must match TResponse (its name or its XmlRoot attribute).
        /// </summary>
        public static TResponse DeserializeObject<TResponse>(string xml)
        {
            var serializer = new XmlSerializer(typeof(TResponse));
            using (var reader = new StringReader(xml))
            {
                return (TResponse)serializer.Deserialize(reader);
            }
        }
    }
}
