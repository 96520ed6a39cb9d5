/*
 * Implements IWebClient over HTTP, downloading and uploading raw bytes with a fresh
 * System.Net.WebClient per call and sending JSON POST requests through HttpWebRequestFactoryJSON.
 */
using Connecter.Composition;
using System;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using sybelio.api.Rest.Web.JSON;
using sybelio.api.Rest.Web;

namespace Connecter.Web
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWebClient))]
    internal class WebClient : IWebClient
    {

        public async Task<byte[]> DownloadDataAsync(string url)
        {
            byte[] data = null;
            // A new client per call, disposed once the await finishes, so concurrent calls share
            // no client state.
            using (var client = new System.Net.WebClient())
            {
                // ConfigureAwait(false) lets the continuation run off the caller's synchronization
                // context, such as the UI thread.
                data = await client.DownloadDataTaskAsync(url).ConfigureAwait(false);
            }
            return data;
        }

        public async Task UploadDataAsync(string url, string method, byte[] data)
        {
            using (var client = new System.Net.WebClient())
            {
                await client.UploadDataTaskAsync(new Uri(url), method, data).ConfigureAwait(false);
            }
        }

        public Task SendPostRequestJsonAsync(string url, object body)
        {
            // The request body is passed to the factory as an object.
            IWebRequest httpWebRequest = HttpWebRequestFactoryJSON.Instance.CreatePostRequest(url, body);
            
            // The send task is returned without awaiting, so any failure surfaces only on that
            // task.
            return httpWebRequest.SendAsync();

        }
    }
}
