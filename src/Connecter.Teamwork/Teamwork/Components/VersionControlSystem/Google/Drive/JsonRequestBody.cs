using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    /// <summary>
    /// JSON body of a Drive request that names only the content type of the file it is about.
    /// </summary>
    internal class JsonRequestBody<T>
    {
        [JsonProperty("mimeType")]
        public T MimeType { get; private set; }

        public JsonRequestBody(T mimeType)
        {
            MimeType = mimeType;
        }
    }
}
