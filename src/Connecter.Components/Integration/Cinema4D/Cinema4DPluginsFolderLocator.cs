/*
 * Lists the Cinema 4D plugin folders for the current user. For each per-version folder under MAXON
 * in application data, it takes the "plugins" child and keeps only the ones that exist on disk.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D {
  internal class Cinema4DPluginsFolderLocator : IApplicationPluginsFoldersLocator {
    private readonly IFileSystem mFileSystem;

    public Cinema4DPluginsFolderLocator(IFileSystem fileSystem) {
      mFileSystem = fileSystem;
    }

    public IEnumerable<DirectoryPath> Locate() {
      var c4DVerstionMaxonFolders = Cinema4DFoldersService.GetC4DVersionFoldersInAppData(mFileSystem);
      return GetPluginsFoldersFromMaxonFolder(c4DVerstionMaxonFolders);
    }

    private IEnumerable<DirectoryPath> GetPluginsFoldersFromMaxonFolder(IEnumerable<DirectoryPath> c4DVersionsFolders) {
      // Versions without a plugins folder are dropped here rather than being returned as paths
      // that do not exist.
      return c4DVersionsFolders.Select(c4DVersionsFolder => c4DVersionsFolder.GetChildDirectoryPath("plugins"))
          .Where(pluginsFolder => mFileSystem.DirectoryExists(pluginsFolder)).ToArray();
    }
  }
}
