/*
 * Maps an item, or an item's content hash, to a storage path using the given separator; also
 * reports whether deletion is supported.
 */
using Connecter.Cryptography;
using Connecter.Model.Items;
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    interface IStorageSchema
    {
        bool SupportsItemDeletion { get; }
        string GetStoragePath(Guid itemGuid, StorageLocation storageLocation, char separator);
        string GetStoragePathForContent(Guid itemGuid, SHA256Hash contentHash, StorageLocation storageLocation, char separator);
    }
}
