/*
 * Finds the per-version Cinema 4D folders in the user's roaming application data. It first looks
 * for a top-level folder named MAXON, then lists the direct subfolders of that folder whose names
 * contain "CINEMA". When there is no MAXON folder, the result is an empty sequence.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D {
  internal static class Cinema4DFoldersService {
    public static DirectoryPath TryFindMaxonFolderInAppData(IFileSystem fileSystem) {
      var appdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
      // Only the top level of application data is searched; with no match FirstOrDefault returns
      // the default DirectoryPath.
      return fileSystem.EnumerateDirectoryPaths(appdata, SearchOption.TopDirectoryOnly).FirstOrDefault(p => p.HasName("MAXON"));
    }

    public static IEnumerable<DirectoryPath> GetC4DVersionFoldersInAppData(IFileSystem fileSystem) {
      var c4DVersionMaxonFolders = Enumerable.Empty<DirectoryPath>();
      var maxonFolder = TryFindMaxonFolderInAppData(fileSystem);
      // This guard turns a missing MAXON folder into an empty result instead of an enumeration of
      // a missing path.
      if (maxonFolder.IsNotNullOrEmpty()) {
        c4DVersionMaxonFolders = GetC4DVersionFoldersFromMaxonFolder(fileSystem, maxonFolder);
      }
      return c4DVersionMaxonFolders;
    }

    private static IEnumerable<DirectoryPath> GetC4DVersionFoldersFromMaxonFolder(IFileSystem fileSystem, DirectoryPath maxonFolderPath) {
      // ToArray runs the listing at once, so callers get a fixed snapshot rather than re-reading
      // the disk on each enumeration.
      return fileSystem.EnumerateDirectories(maxonFolderPath.FullPath, SearchOption.TopDirectoryOnly).Select(p => DirectoryPath.Create(p))
          .Where(p => p.Name.Contains("CINEMA", true)).ToArray();
    }
  }
}
