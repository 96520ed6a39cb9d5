using System;
using System.IO;

namespace sybelio.IO
{
    /// <summary>
    /// A folder's details as <see cref="DirectoryInfoWrap"/> gives them from a <see cref="DirectoryInfo"/>.
    /// </summary>
    public interface IDirectoryInfo
    {
        FileAttributes Attributes { get; }

        DateTime CreationTime { get; }

        DateTime LastWriteTime { get; }

        string FullName { get; }

        string Name { get; }

        bool Exists { get; }
    }
}
