/*
 * Produces the property rows shown for a package item. RunCoreAsync first looks for metadata
 * cached in the item's external properties under PackageMetadataExternalProperty. If none is
 * found, it reads the metadata from the item's file with UAssetPackageMetadataReader, caching it
 * only when the read succeeds. When metadata is available, DisplayInfo is replaced with rows built
 * by GetProperties; otherwise it stays the empty info passed to the base constructor. A package
 * with exactly one asset gets detailed rows, while any other count gets a summary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.IO;
using Connecter.UI.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class UAssetPakItemDisplayInfoProvider : ItemDisplayInfoProviderBase
	{
		private const string PackageMetadataExternalProperty = "UPackage_PackageMetadata";

		/// <summary>
		/// Shared starting value handed to the base class; it remains the displayed info whenever
		/// no metadata can be obtained.
		/// </summary>
		private static readonly ItemDisplayInfo mEmptyDisplayInfo = ItemDisplayInfo.Empty;

		private readonly IFileContentService mFileContentService;
		private readonly IBaseItem mItem;

		public UAssetPakItemDisplayInfoProvider(IFileContentService fileContentService, IBaseItem item, CancellationToken cancellation)
			: base(mEmptyDisplayInfo, cancellation)
		{
			this.mFileContentService = fileContentService;
			this.mItem = item;
		}

		protected override Task RunCoreAsync()
		{
			// The cancellation token passed to Task.Run only prevents the delegate from starting
			// if it is already cancelled; the read itself is not given the token.
			return Task.Run(async () =>
			{
				IUAssetsPackageMetadata metadata = this.mItem.ExternalProperties.GetValue<IUAssetsPackageMetadata>(PackageMetadataExternalProperty);

				if (metadata == null)
				{
					// We were not able to read metadata from cuap as expected
					var reader = new UAssetPackageMetadataReader(this.mFileContentService);

					ReadUAssetPackageMetadataResult readResult = await reader.ReadMetadataFromFileAsync(this.mItem.FilePath).ConfigureAwait(continueOnCapturedContext: false);

					// Taken from the result even when the read failed, so a failed read can still
					// display whatever metadata it carries, though it is not cached.
					metadata = readResult.Metadata;

					if (readResult.IsSuccessful)
					{
						// The Contains check avoids a duplicate-key add if the property was set
						// between the lookup and this point.
						if (!this.mItem.ExternalProperties.Contains(PackageMetadataExternalProperty)) this.mItem.ExternalProperties.Add(PackageMetadataExternalProperty, metadata);
					}
				}

				if (metadata != null)
				{
					this.DisplayInfo = new ItemDisplayInfo(GetProperties(metadata));
				}
			}, mCancellation);
		}

		private IEnumerable<ItemPropertyDisplayInfo> GetProperties(IUAssetsPackageMetadata metadata)
		{
			int numAssets = metadata.Assets.Count();

			// Only exactly one asset gets the detailed rows. Zero or several, for example 3, yield
			// just "Number of Assets: 3" plus the Packaged row.
			if (numAssets == 1)
			{
				var result = new List<ItemPropertyDisplayInfo>();
				IUassetInfo asset = metadata.Assets.First();

				result.Add(new ItemPropertyDisplayInfo("Name", asset.Name));
				result.Add(new ItemPropertyDisplayInfo("Type", GetAssetTypeText(asset)));

				if (asset.TagsAndValues.Any())
				{
					AddTagsAndValues(asset.TagsAndValues, result);
				}

				if (asset.SourceFilePaths.Any())
				{
					AddSourceFiles(asset.SourceFilePaths, result);
				}

				// Rows end up ordered as Name, Type, tags, source files, Engine Version and
				// Packaged, matching the order of the Add calls.
				result.Add(new ItemPropertyDisplayInfo("Engine Version", asset.EngineVersion.ToString()));
				result.Add(this.GetPackagedAtProperty(metadata.CreatedAt));

				return result;
			}
			else
			{
				return new ItemPropertyDisplayInfo[]
				{
					new ItemPropertyDisplayInfo("Number of Assets", numAssets.ToString()),
					this.GetPackagedAtProperty(metadata.CreatedAt)
				};
			}
		}

		/// <summary>
		/// Prefers the asset's own display name and falls back to formatting the raw asset class
		/// only when that name is null or empty.
		/// </summary>
		private string GetAssetTypeText(IUassetInfo assetInfo)
		{
			if (assetInfo.AssetClassDisplayName.IsNotNullOrEmpty())
			{
				return assetInfo.AssetClassDisplayName;
			}
			else
			{
				return AssetClassFormatter.AssetClassToAssetType(assetInfo.AssetClass);
			}
		}

		private void AddTagsAndValues(IEnumerable<IUAssetTagValuePairInfo> tagsAndValues, List<ItemPropertyDisplayInfo> result)
		{
			foreach (IUAssetTagValuePairInfo tagInfo in tagsAndValues)
			{
				result.Add(new ItemPropertyDisplayInfo(tagInfo.KeyDisplayName, tagInfo.ValueDisplayText));
			}
		}

		/// <summary>
		/// Adds one row per path, all labelled "Source File", so several sources repeat the same
		/// label.
		/// </summary>
		private void AddSourceFiles(IEnumerable<string> sourceFilePaths, List<ItemPropertyDisplayInfo> result)
		{
			foreach (string sourceFile in sourceFilePaths)
			{
				result.Add(new ItemPropertyDisplayInfo("Source File", sourceFile));
			}
		}

		private ItemPropertyDisplayInfo GetPackagedAtProperty(System.DateTime createdAt)
		{
			return new ItemPropertyDisplayInfo("Packaged", Connecter.DateTimeFormatter.Format(createdAt));
		}

		protected override void OnDispose()
		{
		}
	}
}
