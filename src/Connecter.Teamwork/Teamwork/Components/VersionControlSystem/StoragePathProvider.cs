/*
 * Turns an item GUID and storage location, optionally with a content hash, into a storage path. It
 * hands the work to the injected schema and passes along the current separator. The separator
 * defaults to '/' and can be changed later, so each call uses whatever value it holds at that
 * moment.
 */
using System;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class StoragePathProvider : IStoragePathProvider
    {
        private const char DefaultSeparator = '/';
        private readonly IStorageSchema mStorageSchema;
        /// <summary>
        /// Changing this after construction affects every path this instance builds afterwards.
        /// </summary>
        public char PathSeparator { get; set; }

        public StoragePathProvider( IStorageSchema storageSchema )
           :this(storageSchema, DefaultSeparator )  {}
      
        public StoragePathProvider(IStorageSchema storageSchema, char pathSeparator )
        {
            mStorageSchema     = storageSchema;
            PathSeparator      = pathSeparator;
        }

        public string GetStoragePath(Guid itemGuid, StorageLocation storageLocation )
        {
            return mStorageSchema.GetStoragePath(itemGuid, storageLocation, PathSeparator);
        }

        public string GetStoragePath( Guid itemGuid, Cryptography.SHA256Hash hash, StorageLocation storageLocation )
        {
            // The hash overload calls the schema's content-specific method instead of
            // GetStoragePath.
            return mStorageSchema.GetStoragePathForContent(itemGuid, hash, storageLocation, PathSeparator );
        }
    }
}
