/*
 * Describes one asset in a package: its name, class with display name, package, engine version,
 * source file paths and tag-value pairs.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IUassetInfo
  {
    string Name { get; }

    string AssetClass { get; }

    string AssetClassDisplayName { get; }

    string PackageName { get; }

    VersionInfo EngineVersion { get; }

    IEnumerable<string> SourceFilePaths { get; }

    IEnumerable<IUAssetTagValuePairInfo> TagsAndValues { get; }
  }
}
