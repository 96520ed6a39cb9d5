/*
 * Async web calls: download bytes from a URL, upload bytes with a method, or post an object body.
 */
using System.Threading.Tasks;

namespace Connecter.Web
{
    public interface IWebClient
    {
        Task<byte[]> DownloadDataAsync(string url);
        Task UploadDataAsync(string url, string method, byte[] data);
        Task SendPostRequestJsonAsync(string url, object body);
    }
}
