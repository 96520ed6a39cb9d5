using System;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	/// <summary>
	/// Storage schema based on content's hash. Stores items primarily based on the <see cref="SHA256Hash"/>.
	/// The content is saved on the storage location described by the first two characters of the hash and then the content is
	/// saved under a file named after the hash, e.g. 73 -> 73738b3…e8f7d.
	/// This storage schema does not support removal of items.
	/// </summary>
	internal class ContentAddressableStorageSchema : IStorageSchema
	{
		/// <summary>
		/// Shared instance; the class keeps no state, so one copy serves all callers.
		/// </summary>
		public static readonly ContentAddressableStorageSchema Instance = new ContentAddressableStorageSchema();

		public bool SupportsItemDeletion
		{
			get { return false; }
		}

		public string GetStoragePath(Guid itemGuid, StorageLocation storageLocation, char separator)
		{
			// Content here is located only by hash, so there is no per-item path and callers get
			// null.
			return null;
		}

		public string GetStoragePathForContent(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation, char separator)
		{
			// The first two characters of the hash name the folder, e.g. "73" then the separator
			// then the full hash; the hash string must be at least two characters.
			var hashAsString = hash.ToString();
			return string.Format("{1}{0}{2}", separator, hashAsString.Substring(0, 2), hashAsString);
		}
	}
}
