using System;
using System.ComponentModel.Composition;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	/// <summary>
	/// Storage schema that stores an asset based on its item guid. Each asset is stored at a unique
	/// folder named after the asset's item guid. Inside this folder, the content of the asset is saved with
	/// a name of the content's hash.
	/// </summary>
	[Export(typeof(IStorageSchema))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class PerAssetStorageSchema : IStorageSchema
	{
		/// <summary>
		/// Also exported as a shared MEF part, so the container may hold a second instance besides
		/// this one.
		/// </summary>
		public static readonly PerAssetStorageSchema Instance = new PerAssetStorageSchema();

		public bool SupportsItemDeletion
		{
			get { return true; }
		}

		public string GetStoragePath(Guid itemGuid, StorageLocation storageLocation, char separator)
		{
			// Only root and subfolder locations are mapped; any other type throws
			// NotSupportedException.
			switch (storageLocation.Type)
			{
				case StorageLocationType.RootFolder:
					return itemGuid.ToString();
				case StorageLocationType.Subfolder:
					// Gives "itemGuid/subfolder" with the given separator; content paths add the
					// hash below this.
					return string.Format("{0}{1}{2}", itemGuid, separator, storageLocation.SubfolderName);
				default:
					throw new NotSupportedException("Storage path not supported");
			}
		}

		public string GetStoragePathForContent(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation, char separator)
		{
			switch (storageLocation.Type)
			{
				case StorageLocationType.RootFolder:
					return GetStoragePathInRootFolder(itemGuid, hash, separator);
				case StorageLocationType.Subfolder:
					return GetStoragePathInSubolder(itemGuid, hash, storageLocation.SubfolderName, separator);
				default:
					throw new NotSupportedException("storage location type is not supported");
			}
		}

		private static string GetStoragePathInRootFolder(Guid itemGuid, SHA256Hash hash, char separator)
		{
			// Gives "itemGuid/hash", so every version of one asset sits in the asset's folder and
			// deleting that folder removes them all.
			return string.Format("{1}{0}{2}", separator, itemGuid, hash);
		}

		private string GetStoragePathInSubolder(Guid itemGuid, SHA256Hash hash, Guid subfolderName, char separator)
		{
			// Gives "itemGuid/subfolder/hash", matching the prefix from GetStoragePath for the
			// same location.
			return string.Format("{1}{0}{2}{0}{3}", separator, itemGuid, subfolderName, hash);
		}
	}
}
