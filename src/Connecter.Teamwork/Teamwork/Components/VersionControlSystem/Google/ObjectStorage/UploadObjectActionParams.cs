/*
 * Pairs a content stream with its destination object path, both fixed at construction and
 * read-only from outside.
 */
using System.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
    class UploadObjectActionParams
    {
        public Stream ContentStream { get; private set; }

        public WebFilePath ObjectName { get; private set; }

        public UploadObjectActionParams(Stream contentStream, WebFilePath objectName)
        {
            // The stream reference is stored as given, not read or copied here.
            ContentStream = contentStream;
            ObjectName = objectName;
        }
    }
}
