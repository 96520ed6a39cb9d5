/*
 * Contract for building an item's storage path, with or without a content hash, using a settable
 * PathSeparator.
 */
using Connecter.Model.Items;
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    interface IStoragePathProvider
    {
        char PathSeparator { get; set; }
        string GetStoragePath(Guid itemGuid, StorageLocation storageLocation);
        string GetStoragePath(Guid itemGuid, Cryptography.SHA256Hash hash, StorageLocation storageLocation);
    }
}
