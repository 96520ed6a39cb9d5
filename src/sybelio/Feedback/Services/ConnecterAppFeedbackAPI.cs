/*
 * Send runs three steps in a fixed order: build a POST request, write the serialized body, then
 * block while reading the reply. ContentLength must be set before GetRequestStream opens the body,
 * and the body must be written before GetResponse sends it.
 */
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace sybelio.Feedback.Services
{
    /// <summary>
    /// Posts the feedback as JSON to the support web service (Settings.FeedbackServiceUrl) and maps
    /// the reply body to a Response.
    /// </summary>
    internal class ConnecterAppFeedbackAPI : IFeedbackAPI
    {
        public Response Send(Feedback feedback)
        {
            HttpWebRequest request = CreateRequest();
            SetRequestBody(request, feedback);

            return SendRequest(request);
        }

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.FeedbackServiceUrl);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["authorization"] = "YOUR_API_KEY";
            return request;
        }

        private void SetRequestBody(HttpWebRequest request, Feedback feedback)
        {
            // The length is the UTF-8 byte count, not the character count, so it matches the body
            // even for non-ASCII text: "é" is one char but two bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(feedback));
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private Response SendRequest(HttpWebRequest request)
        {
            string result = null;
            // GetResponse throws WebException on HTTP error statuses and network failures; nothing
            // here catches it, so it reaches Send's caller.
            using (WebResponse response = request.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
            // An empty reply body counts as success; any other body must be JSON shaped like
            // Response, or DeserializeObject throws.
            return !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<Response>(result) : Response.Success();
        }
    }
}
