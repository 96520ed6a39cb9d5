/*
 * Top-level metadata for a package of Unreal assets: its creation time and asset list, exposed to
 * IUAssetsPackageMetadata as a sequence of IUassetInfo.
 */
using Connecter.Model.Items;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class UAssetsPackageMetadata : IUAssetsPackageMetadata
    {
        public DateTime CreatedAt { get; set; }

        public UAssetInfo[] Assets { get; set; }

        IEnumerable<IUassetInfo> IUAssetsPackageMetadata.Assets { get { return this.Assets; } }

        public UAssetsPackageMetadata() { }

        public UAssetsPackageMetadata(DateTime createdAt, UAssetInfo[] assets)
        {
            this.CreatedAt = createdAt;
            this.Assets = assets;
        }

        /// <summary>
        /// Copies the sequence into an array, while the parameterless constructor leaves Assets
        /// null.
        /// </summary>
        public UAssetsPackageMetadata(DateTime createdAt, IEnumerable<UAssetInfo> assets)
            : this(createdAt, assets.ToArray()) { }
    }
}
