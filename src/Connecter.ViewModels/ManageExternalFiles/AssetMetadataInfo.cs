/*
 * Pairs an asset's metadata with the directory its file was found in and the other directories
 * that list it, taking these values from a file view model.
 */
using System.Linq;

using Connecter.IO;
using Connecter.Model;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal sealed class AssetMetadataInfo
	{
		public readonly IMaxAssetMetadata AssetMetadata;
		public readonly DirectoryPath FoundInDirectory;
		public readonly DirectoryPath[] AdditionalDirectories;

		public static AssetMetadataInfo FromViewModel (ExternalFileViewModel file, IMaxAssetMetadata assetMeta)
		{
			// Each FoundInDirectories entry is cast to FoundInDirectoryViewModel, and an entry of
			// another type throws during the cast. The paths are collected into a new array.
			return new AssetMetadataInfo(assetMeta, file.FoundInDirectoryFullPath,
				file.FoundInDirectories.Cast<FoundInDirectoryViewModel>().Select(vm => vm.FullPath).ToArray());
		}

		public AssetMetadataInfo (IMaxAssetMetadata assetMeta, DirectoryPath foundInDirectory, DirectoryPath[] additionalDirectories)
		{
			AssetMetadata = assetMeta;
			FoundInDirectory = foundInDirectory;
			AdditionalDirectories = additionalDirectories;
		}
	}
}
