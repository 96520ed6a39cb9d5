using System;
using System.IO;
using System.Security.Cryptography;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Reads a preview's image file and gives its metadata (content hash and last change, UTC),
    /// or says why it could not: the file is missing, or it could not be read.
    /// </summary>
    internal class PreviewMetadataGenerator
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        public PreviewMetadataGenerator(IFileSystem fileSystem, IItemPreviewsManager itemPreviewsManager)
        {
            mFileSystem = fileSystem;
            mItemPreviewsManager = itemPreviewsManager;
        }

        public GeneratePreviewMetadataResult GenerateMetadata(IItemPreview preview)
        {
            string fileFullPath = preview.FilePath == null ? null : preview.FilePath.FullPath;
            if (string.IsNullOrEmpty(fileFullPath) || !mFileSystem.FileExists(fileFullPath))
            {
                return new GeneratePreviewMetadataResult(PreviewImageStatus.Missing, null, null);
            }

            try
            {
                string hash;
                using (var stream = mFileSystem.OpenFileStream(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sha = SHA256.Create())
                {
                    hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                }
                DateTime updatedAt = mFileSystem.GetFileInfo(fileFullPath).LastWriteTimeUtc;
                return new GeneratePreviewMetadataResult(PreviewImageStatus.Found, new ImageMetadata(hash, updatedAt), null);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new GeneratePreviewMetadataResult(PreviewImageStatus.NotReadable, null, ex);
            }
        }
    }

    internal class GeneratePreviewMetadataResult
    {
        public PreviewImageStatus ImageStatus { get; private set; }
        /// <summary>
        /// Set only when the image was found and read.
        /// </summary>
        public ImageMetadata ImageMetadata { get; private set; }
        public Exception Exception { get; private set; }

        public GeneratePreviewMetadataResult(PreviewImageStatus imageStatus, ImageMetadata imageMetadata, Exception exception)
        {
            ImageStatus = imageStatus;
            ImageMetadata = imageMetadata;
            Exception = exception;
        }
    }
}
