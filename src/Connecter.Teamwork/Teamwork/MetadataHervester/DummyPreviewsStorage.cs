/*
 * Does no storage at all: every lookup completes with a null thumbnail, and every store completes
 * with false without keeping the data.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

    internal class DummyPreviewsStorage : IPreviewsStorage
    {
        public Task<BitmapSource> GetThumbnailAsync(IO.FileName thumbnailName)
        {
            return Task.FromResult<BitmapSource>(null);
        }

        public Task<bool> StoreAsync(IO.FileName thumbnailName, byte[] data)
        {
            return Task.FromResult(false);
        }
    }
}
