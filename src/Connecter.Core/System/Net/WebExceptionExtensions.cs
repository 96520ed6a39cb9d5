using System.Net;


namespace System.Net
{
    /// <summary>
    /// Helper methods for working with the status code of <see cref="WebException"/>
    /// NOTE: any WebException created outside a successful WebResponse will
    /// NOT have an attached StatusCode (e.g. proxy auth failures, DNS resolution
    /// failures, TCP connection failures, etc.)
    /// </summary>
    public static class WebExceptionExtensions
    {
        /// <summary>
        /// Returns null unless the failure is a protocol error with an HTTP response attached, so
        /// DNS, connection and proxy failures always give null.
        /// </summary>
        public static HttpStatusCode? TryGetStatusCode(this WebException ex)
        {
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                // The response is disposed when this block exits, so read its body with
                // GetResponseText before asking for the status code.
                using (var resp = ex.Response as HttpWebResponse)
                {
                    if (resp != null)
                        return resp.StatusCode;
                }
            }
            return null;
        }

        public static bool IsUnauthorized(this WebException ex)
        {
            var statusCode = ex.TryGetStatusCode();
            return statusCode == HttpStatusCode.Unauthorized;
        }

        public static bool IsNotFound(this WebException ex)
        {
            var statusCode = ex.TryGetStatusCode();
            return statusCode == HttpStatusCode.NotFound;
        }


        /// <summary>
        /// A null status code compares unequal, so this returns false.
        /// </summary>
        public static bool IsUnauthorized(this HttpStatusCode? statusCode)
        {
            return statusCode == HttpStatusCode.Unauthorized;
        }


        public static bool IsNotFound(this HttpStatusCode? statusCode)
        {
            return statusCode == HttpStatusCode.NotFound;
        }

        public static bool IsUnauthorized(this HttpStatusCode statusCode)
        {
            return statusCode == HttpStatusCode.Unauthorized;
        }


        public static bool IsNotFound(this HttpStatusCode statusCode)
        {
            return statusCode == HttpStatusCode.NotFound;
        }


        /// <summary>
        /// Compared as an integer because this framework's HttpStatusCode has no named member for
        /// 308.
        /// </summary>
        public static bool Is308(this HttpStatusCode statusCode)
        {
            return (int)statusCode == 308;
        }
        


        //discovered that when communicating with some servers that issue errors,
        //the response must be read before attempting to get the status code
        //http://stackoverflow.com/questions/219430/webresponse-implements-idisposable-exactly-why
        public static string GetResponseText(this WebResponse response)
        {
            // Reads the whole body and closes the stream, so the body can be read only once per
            // response.
            using (var stream = response.GetResponseStream())
            using (var streamReader = new System.IO.StreamReader(stream))
                return streamReader.ReadToEnd();
        }


        //discovered that when communicating with some servers that issue errors,
        //the response must be read before attempting to get the status code
        //http://stackoverflow.com/questions/219430/webresponse-implements-idisposable-exactly-why
        public static string GetResponseText(this HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var streamReader = new System.IO.StreamReader(stream))
                return streamReader.ReadToEnd();
        }

    
    }
}
