/*
 * Inputs for ReviewVersionAction: the item under review, its revisions in the order the first
 * reviewable one is picked from, and the local root for downloaded previews.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class ReviewVersionActionParams
  {
    public ReviewVersionActionParams(IBaseItem item, IEnumerable<IRevisionDetails> content, FilePath versionDownloadsDirectoryPath)
    {
      Item = item;
      Versions = content;
      VersionDownloadsDirectoryPath = versionDownloadsDirectoryPath;
    }

    public IBaseItem Item { get; }
    public IEnumerable<IRevisionDetails> Versions { get; }
    public FilePath VersionDownloadsDirectoryPath { get; }
  }
}
