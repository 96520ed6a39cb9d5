/*
 * Accepts a directory as an Unreal plugins folder only when its path contains both a folder named
 * plugins and one named engine, in any position or order.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  using System.Collections.Generic;
  using System.Linq;

  using Connecter.IO;

  internal class UnrealEginePluginsFolderValidator : IApplicationPluginsFolderValidator
  {
    private readonly IEnumerable<DirectoryName> mExpectedFolderNames = new DirectoryName[] {
      DirectoryName.Create("plugins"),
      DirectoryName.Create("engine")};

    public bool Validate(DirectoryPath directoryPath)
    {
      var folderNamesInPath = directoryPath.GetAllDirectoryNamesInPath();
      return mExpectedFolderNames.All(expectedName => folderNamesInPath.Contains(expectedName));
    }
  }
}
