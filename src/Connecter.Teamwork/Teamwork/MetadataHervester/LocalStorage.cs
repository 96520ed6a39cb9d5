/*
 * Keeps preview thumbnails as files on disk under a root directory, using the same storage schema
 * as the Drive store to build each file's location. Reads check that the file exists and decode
 * its bytes into a bitmap, while writes create the parent folder and then write the bytes. Both go
 * through GetFilePath, so a stored name is found again on read.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

    using sybelio.IO;

    using ConnecterIO = Connecter.IO;

    internal class LocalStorage : IPreviewsStorage
    {
        private readonly IFileSystem mFileSystem;

        private readonly ConnecterIO.DirectoryPath mLocalDirectoryPath;

        private readonly StorageSchema mStorageSchema;

        public LocalStorage(IFileSystem fileSystem, ConnecterIO.DirectoryPath localDirectoryPath, StorageSchema storageSchema)
        {
            this.mFileSystem = fileSystem;
            this.mLocalDirectoryPath = localDirectoryPath;
            this.mStorageSchema = storageSchema;
        }

        public async Task<BitmapSource> GetThumbnailAsync(ConnecterIO.FileName thumbnailName)
        {
            var localThumbnailPath = GetFilePath(thumbnailName);

            // A missing file yields null, and only existing files are read.
            if (await mFileSystem.FileExistsAsync(localThumbnailPath).ConfigureAwait(false))
            {
                var localThumbnailContent = await this.mFileSystem.ReadFileBytesAsync(localThumbnailPath).ConfigureAwait(false);
                return BitmapSourceFactory.FromBytes(localThumbnailContent);
            }

            return null;
        }

        public async Task<bool> StoreAsync(ConnecterIO.FileName thumbnailName, byte[] data)
        {
            var localThumbnailPath = GetFilePath(thumbnailName);

            // Creating the parent folder first lets the write succeed for a name whose directory
            // does not exist yet.
            await mFileSystem.CreateDirectoryIfNotExistsAsync(localThumbnailPath.DirectoryPath).ConfigureAwait(false);

            await mFileSystem.WriteDataToFileAsync(localThumbnailPath, data).ConfigureAwait(false);

            return true;
        }

        private ConnecterIO.FilePath GetFilePath(ConnecterIO.FileName thumbnailName)
        {
            var thumbnailWebResourcePath = mStorageSchema.GetStorageLocation(thumbnailName);

            // The schema location is resolved against the local root, which places the file
            // beneath mLocalDirectoryPath.
            return thumbnailWebResourcePath.GetFilePath(mLocalDirectoryPath);
        }
    }
}
