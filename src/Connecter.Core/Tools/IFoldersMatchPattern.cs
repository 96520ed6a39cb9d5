/*
 * Match pattern tested against a directory path.
 */
using Connecter.IO;


namespace Connecter.Tools {
  public interface IFoldersMatchPattern : IMatchPattern {
    bool IsMatch(DirectoryPath folderPath);
  }
}
