/*
 * Match pattern tested against an image path together with its item's path.
 */
using Connecter.IO;


namespace Connecter.Tools {
  public interface IImagesMatchPattern : IMatchPattern {
    bool IsMatch(FilePath imagePath, FilePath itemPath);
  }
}
