using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace sybelio.IO
{
    /// <summary>
    /// The file system operations <see cref="FileSystem"/> carries out; callers take this interface
    /// so the disk can be replaced.
    /// </summary>
    public interface IFileSystem
    {
        bool FileExists(string fullPath);

        bool DirectoryExists(string fullPath);

        IFileInfo GetFileInfo(string fullPath);

        IDirectoryInfo GetDirectoryInfo(string fullPath);

        FileIdentity GetFileIdentity(string fullPath, bool calcHash = false);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        string[] GetFiles(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption);

        FileStream OpenFileStream(string fullPath, FileMode mode);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options);

        FileStream OpenFileStream(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options, FileSecurity fileSecurity);

        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);

        IEnumerable<string> EnumerateFiles(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption);

        IEnumerable<IFileInfo> EnumerateFileInfos(string directoryPath, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);

        IEnumerable<IFileInfo> EnumerateFileInfos(string directoryPath, FilesFilter filter, bool isExcludeFilter = true, SearchOption searchOption = SearchOption.TopDirectoryOnly);

        IEnumerable<string> EnumerateDirectories(string path, SearchOption searchOption);

        IEnumerable<string> EnumerateDirectories(string path, FilesFilter filter, SearchOption searchOption);

        bool CopyFile(string sourceFullPath, string destinationFullPath);

        bool CopyFile(string sourceFullPath, string destinationFullPath, string newFileName);

        bool CopyFile(string sourceFullPath, string destinationFullPath, out string newFileName);

        void CopyFile(string sourceFilePath, string destinationFilePath, bool overwriteIfExists);

        IEnumerable<string> CopyFiles(IEnumerable<string> sourceFullPaths, string destinationFullPath);

        IEnumerable<string> CopyFiles(IEnumerable<string> sourceFullPaths, string destinationFullPath, IEnumerable<string> newFileNames);

        void CreateFile(string path, byte[] bytes);

        void RenameFile(string fullPath, string newName);

        void MoveFile(string fileFullPath, string newFileFullPath, bool overwriteIfExists);

        bool CreateDirectory(string fullPath);

        void RenameDirectory(string fullPath, string newName);

        void MoveDirectory(string oldFullPath, string newFullPath, bool overwriteIfExists);

        void CopyDirectory(string sourceFullPath, string destFullPath, bool overwriteIfExists);

        bool DeleteFile(string fullPath, bool moveToRecycleBin = false);

        IEnumerable<string> DeleteFiles(IEnumerable<string> fullPaths, bool moveToRecycleBin);

        bool DeleteDirectory(string fullPath, bool moveToRecycleBin = false, bool onlyIfEmpty = false);
    }
}
