/*
 * Describes one Unreal asset for package metadata: its name, class, package, engine version,
 * source files and tags.
 */
using Connecter.Model.Items;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class UAssetInfo : IUassetInfo
    {
        public string Name { get; set; }

        public string AssetClass { get; set; }

        public string AssetClassDisplayName { get; set; }

        public string PackageName { get; set; }

        public VersionInfo EngineVersion { get; set; }

        public IEnumerable<string> SourceFilePaths { get; set; }

        public IEnumerable<UAssetTagValuePairInfo> TagsAndValues { get; set; }

        /// <summary>
        /// Exposes the concrete tag list through the interface's element type, returning the same
        /// sequence object.
        /// </summary>
        IEnumerable<IUAssetTagValuePairInfo> IUassetInfo.TagsAndValues { get { return this.TagsAndValues; } }

        public UAssetInfo()
        {
            // Both sequences start empty rather than null, so consumers can enumerate them unless
            // a setter assigns null.
            this.SourceFilePaths = Enumerable.Empty<string>();
            this.TagsAndValues = Enumerable.Empty<UAssetTagValuePairInfo>();
        }

        public override string ToString()
        {
            return $"Name: {Name}, AssetClass: {AssetClass}, AssetClassDisplayName: {AssetClassDisplayName}";
        }
    }
}
