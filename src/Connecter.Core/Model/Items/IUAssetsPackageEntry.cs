/*
 * One package entry: its file name and its path relative to the package.
 */
using Connecter.IO;

namespace Connecter.Model.Items
{
  public interface IUAssetsPackageEntry
  {
    FileName FileName { get; }

    string RelativeFilePath { get; }
  }
}
