/*
 * Adds a helper to any IWebClient that downloads a URL's bytes and deserializes them as JSON into
 * the requested type.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Connecter.Web
{
    public static class IWebClientExtensions
    {
        public static async Task<T> DownloadJsonDataAsync<T>(this IWebClient client, string url)
        {
            var jsonData = await client
                .DownloadDataAsync(url)
                .ConfigureAwait(false);

            return JSONSerializer.Instance.DeserializeFromBytes<T>(jsonData);
        }
    }
}
