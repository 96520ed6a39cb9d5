using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web.XML
{
    /// <summary>
    /// Written from its caller (AzureBlobStoreApi; no part holds it), beside HttpWebRequestFactoryJSON:
    /// requests whose replies are read as XML (HttpWebRequestXML). A body that is a list (the Azure
    /// BlockList) is written as an element named after its type holding one element per entry, named
    /// after the entry's type with the entry's text (e.g. &lt;BlockList&gt;&lt;Latest&gt;id&lt;/Latest&gt;...);
    /// any other body goes through XmlSerializer.
    /// </summary>
    internal class HttpWebRequestFactoryXML : HttpWebRequestFactoryBase, IWebRequestFactory
    {
        public static readonly HttpWebRequestFactoryXML Instance = new HttpWebRequestFactoryXML();

        protected override IWebRequest CreateRequestCore(string url)
        {
            return new HttpWebRequestXML(url);
        }

        protected override IWebRequest CreateRequestCore(string url, ParameterCollection parameters)
        {
            return new HttpWebRequestXML(url, parameters);
        }

        protected override IWebRequest CreatePostRequestCore(string url, object body)
        {
            return new HttpWebRequestXML(url, SerializeBody(body))
            {
                ContentType = "application/xml",
                Method = "POST"
            };
        }

        protected override IWebRequest CreatePostRequestCore(string url, object body, ParameterCollection parameters)
        {
            return new HttpWebRequestXML(url, SerializeBody(body), parameters)
            {
                ContentType = "application/xml",
                Method = "POST"
            };
        }

        static byte[] SerializeBody(object body)
        {
            if (body is IEnumerable entries && !(body is string))
            {
                var element = new XElement(body.GetType().Name,
                    entries.Cast<object>().Select(entry => new XElement(entry.GetType().Name, entry.ToString())));
                return Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + element.ToString(SaveOptions.DisableFormatting));
            }

            using (var writer = new StringWriter())
            {
                new XmlSerializer(body.GetType()).Serialize(writer, body);
                return Encoding.UTF8.GetBytes(writer.ToString());
            }
        }
    }
}
