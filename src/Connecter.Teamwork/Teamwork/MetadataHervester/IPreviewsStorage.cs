/*
 * Contract for storing thumbnail bytes by FileName and reading them back as a BitmapSource;
 * storing returns a bool.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;

namespace Connecter.Teamwork.MetadataHervester
{
    interface IPreviewsStorage
    {
        Task<BitmapSource> GetThumbnailAsync(FileName thumbnailName);

        Task<bool> StoreAsync(FileName thumbnailName, Byte[] data);
    }
}
