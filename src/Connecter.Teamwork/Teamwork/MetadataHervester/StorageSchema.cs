/*
 * Builds storage paths for previews under a per-feature folder, taking the Guid once at
 * construction and the file name on each call.
 */
using System;

namespace Connecter.Teamwork.MetadataHervester
{
    using IO;

    internal class StorageSchema
    {
        private readonly string mStorageLoationFormat;

        public StorageSchema(Guid featureGuid)
        {
            // The doubled braces survive this format as {0}, so a later file name a.png yields
            // RemovePreviewsCache/<guid>/a.png.
            mStorageLoationFormat = string.Format("RemovePreviewsCache/{0}/{{0}}", featureGuid);
        }

        public WebResourcePath GetStorageLocation(FileName fileName)
        {
            return new WebResourcePath(string.Format(mStorageLoationFormat, fileName));
        }

        public WebFilePath GetFilePathStorageLocation(FileName fileName)
        {
            return new WebFilePath(string.Format(mStorageLoationFormat, fileName));
        }
    }
}
