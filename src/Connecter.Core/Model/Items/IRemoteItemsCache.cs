/*
 * Loads a WPF bitmap thumbnail for a file path asynchronously.
 */
using Connecter.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model.Items
{
  public interface IRemoteItemsCache
  {
    Task<BitmapSource> GetThumbnailAsync( FilePath filePath );
  }
}
