using System;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.ViewModels.Components.PersonalWorkspaceBackup
{
  /// <summary>
  /// Status of a directory as the backup settings window shows it: found, missing, or there but
  /// not readable.
  /// </summary>
  internal static class FileSystemDirectoryStatusExtensions
  {
    public static Task<DirectoryStatus> GetDirectoryStatusAsync(this IFileSystem fileSystem, string directoryFullPath)
    {
      return Task.Run(() =>
      {
        if (!fileSystem.DirectoryExists(directoryFullPath))
        {
          return DirectoryStatus.MissingFromFS;
        }

        try
        {
          // Reading one entry is enough to find a directory that exists but cannot be listed.
          fileSystem.EnumerateFileInfos(directoryFullPath).FirstOrDefault();
          return DirectoryStatus.Found;
        }
        catch (UnauthorizedAccessException)
        {
          return DirectoryStatus.NotAccessible;
        }
      });
    }
  }
}
