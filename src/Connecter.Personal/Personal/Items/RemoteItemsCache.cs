/*
 * Supplies a remote items cache that holds no thumbnails: every request completes immediately with
 * a null image, whatever the path.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Personal.Items {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRemoteItemsCache))]
    class RemoteItemsCache : IRemoteItemsCache {
        public Task<BitmapSource> GetThumbnailAsync(FilePath filePath) {
            return Task.FromResult((BitmapSource)null);
        }
    }
}
