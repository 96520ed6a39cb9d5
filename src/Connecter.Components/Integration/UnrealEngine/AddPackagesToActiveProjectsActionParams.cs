/*
 * Carries the package file paths to be extracted; they are set once in the constructor and are
 * read-only afterwards.
 */
using System.Collections.Generic;
using Connecter.IO;


namespace Connecter.Components.Integration.UnrealEngine
{
  internal class AddPackagesToActiveProjectsActionParams
  {
    public IReadOnlyList<FilePath> PackageFilePaths { get; private set; }
    
    public AddPackagesToActiveProjectsActionParams(
      IReadOnlyList<FilePath> packageFilePaths)
    {
      PackageFilePaths = packageFilePaths;
    }
  }
}
