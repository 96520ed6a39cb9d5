/*
 * Loads image data for a preview asynchronously, with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IPreviewSourceAsyncImageDataProvider
    {
        Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation);
    }
}
