using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Written from its callers (GetPreviewContentAsync and GetPreviewThumbnailContentAsync, .5) in
    /// place of DownloadPreviewContentAction (left out: written against a storage provider that
    /// downloads into a folder itself, which no built provider does): fetches the stored preview or
    /// thumbnail content through GetVersionFileContentResultAction and writes it into the download
    /// directory, named after its hash and format.
    /// </summary>
    internal partial class VersionControlSystem
    {
        private async Task<DownloadVersionFileContentResult> DownloadPreviewContentAsync(Guid itemGuid, SHA256Hash hash, FileExtension format,
            StorageLocation storageLocation, DirectoryPath downloadDirectoryPath, CancellationToken cancellation)
        {
            // Without a hash or a known format there is nothing to fetch.
            if (hash == null || format.IsNullOrEmpty())
                return DownloadVersionFileContentResult.VersionFileNotAvailable();

            var content = await new GetVersionFileContentResultAction(mStorageProvider,
                new GetVersionFileContentResultActionParams(itemGuid, hash, storageLocation, cancellation)).ExecuteAsync().ConfigureAwait(false);

            switch (content.Status)
            {
                case GetVersionFileContentStatus.Successful:
                    mFileSystem.CreateDirectoryIfNotExists(downloadDirectoryPath);
                    var filePath = downloadDirectoryPath.GetFilePath(hash.ToString(), format);
                    mFileSystem.CreateFile(filePath, content.ContentBytes);
                    return DownloadVersionFileContentResult.Successful(filePath);
                case GetVersionFileContentStatus.Cancelled:
                    return DownloadVersionFileContentResult.Cancelled();
                case GetVersionFileContentStatus.MissingFileContent:
                    return DownloadVersionFileContentResult.VersionFileNotAvailable();
                default:
                    return DownloadVersionFileContentResult.Failed();
            }
        }
    }
}
