/*
 * Holds the inputs of one upload, the blob name and its content stream, which the upload rewinds
 * before each send.
 */
using System.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure {
    internal class UploadBlobActionParams {
        public WebFilePath BlobName { get; private set; }

        public MemoryStream ContentStream { get; private set; }

        public UploadBlobActionParams(WebFilePath blobName, MemoryStream contentStream) {
            BlobName = blobName;
            ContentStream = contentStream;
        }
    }
}
