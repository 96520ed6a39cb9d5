/*
 * Turns a wrapped provider's relative storage paths into rooted ones by putting that provider's
 * path separator in front, both for an item's storage path and for one hashed file.
 */
using System;
using Connecter.Cryptography;
using Connecter.Model.Items;
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
	internal class DropboxStoragePathProvider
	{
		private readonly IStoragePathProvider mStoragePathProvider;

		public DropboxStoragePathProvider(IStoragePathProvider storagePathProvider)
		{
			mStoragePathProvider = storagePathProvider;
		}

		public string GetStoragePath(Guid itemGuid, StorageLocation storageLocation)
		{
			// With separator "/" and inner path "a/b", this returns "/a/b".
			return string.Format ("{0}{1}", mStoragePathProvider.PathSeparator, mStoragePathProvider.GetStoragePath(itemGuid, storageLocation));
		}

		public string GetFilePathFor(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			// Prefixes the same way, but the inner overload that takes the hash gives the path.
			return string.Format ("{0}{1}", mStoragePathProvider.PathSeparator, mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
		}
	}
}
