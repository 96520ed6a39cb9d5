/*
 * Inputs for RemoveFromVersionControlAction: the item to remove, and the local downloads root,
 * which may be empty to skip deleting downloaded files.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveFromVersionControlActionParams
  {
    public RemoveFromVersionControlActionParams(IBaseItem item, FilePath versionDownloadsDirectoryPath)
    {
      Item = item;
      VersionDownloadsDirectoryPath = versionDownloadsDirectoryPath;
    }

    public IBaseItem Item { get; }
    public FilePath VersionDownloadsDirectoryPath { get; }
  }
}
