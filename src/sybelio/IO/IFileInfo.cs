using System;
using System.IO;

namespace sybelio.IO
{
    /// <summary>
    /// A file's details as <see cref="FileInfoWrap"/> gives them from a <see cref="FileInfo"/>.
    /// </summary>
    public interface IFileInfo
    {
        FileAttributes Attributes { get; set; }

        DateTime CreationTime { get; set; }

        DateTime CreationTimeUtc { get; set; }

        IDirectoryInfo Directory { get; }

        string DirectoryName { get; }

        string Extension { get; }

        string FullName { get; }

        bool IsReadOnly { get; set; }

        DateTime LastAccessTime { get; set; }

        DateTime LastAccessTimeUtc { get; set; }

        DateTime LastWriteTime { get; set; }

        DateTime LastWriteTimeUtc { get; set; }

        long Length { get; }

        bool Exists { get; }

        string Name { get; }

        void Refresh();
    }
}
