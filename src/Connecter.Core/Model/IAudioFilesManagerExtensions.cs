/*
 * Lets IAudioFilesManager calls take an item instead of its parts. The checks receive the item's
 * Extension, and the metadata read receives its FilePath.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class IAudioFilesManagerExtensions
    {
        public static bool IsAudio(this IAudioFilesManager manager, IBaseItem item)
        {
            return manager.IsAudio(item.Extension);
        }

        public static bool CanGetMetadata(this IAudioFilesManager manager, IBaseItem item)
        {
            return manager.CanGetMetadata(item.Extension);
        }

        public static Task<GetFileMetadataResult> GetMetadataAsync(this IAudioFilesManager manager, IBaseItem item, System.Threading.CancellationToken cancellation)
        {
            // The manager's task is returned without awaiting, and the cancellation token is
            // passed through unchanged.
            return manager.GetMetadataAsync(item.FilePath, cancellation);
        }
    }
}
