/*
 * Describes a stored file by its web path, bin status, creation time and size. Path is converted
 * from FilePath on every read rather than stored.
 */
using System;

namespace Connecter.IO
{
    public class StorageFile : StorageItem
    {
        public WebFilePath FilePath { get; private set; }
        public override WebResourcePath Path { get { return FilePath.ToWebResourcePath(); } }
        public long Size { get; private set; }

        public StorageFile(WebFilePath filePath, bool isInBin, DateTime createdAt, long size)
            : base(isInBin, createdAt)
        {
            FilePath = filePath;
            Size = size;
        }
    }
}
