/*
 * Match pattern tested against a single item file path.
 */
using Connecter.IO;


namespace Connecter.Tools {
  public interface IItemsMatchPattern : IMatchPattern {
    bool IsMatch(FilePath itemPath);
  }
}
