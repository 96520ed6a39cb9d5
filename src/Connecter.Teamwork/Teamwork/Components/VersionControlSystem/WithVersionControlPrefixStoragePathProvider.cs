/*
 * Builds the same schema-based paths as the plain provider but puts a fixed VersionControl folder
 * and the feature GUID in front, joined with the current separator. For example, with separator
 * '/' and a schema result of a/b, the path becomes VersionControl/<feature guid>/a/b. Both
 * overloads add the same prefix; only the inner schema call differs.
 */
using System;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class WithVersionControlPrefixStoragePathProvider : IStoragePathProvider
    {
        private const char   DefaultSeparator            = '/';
        private const string VersionControlRootFolder    = "VersionControl";      
        private readonly IStorageSchema mStorageSchema;
        /// <summary>
        /// In the interpolated path this GUID uses its default format, which has hyphens and no
        /// braces.
        /// </summary>
        private readonly Guid mFeatureGuid;
        public char PathSeparator { get; set; }

        public WithVersionControlPrefixStoragePathProvider(IStorageSchema storageSchema, Guid featureGuid )
           :this(storageSchema, featureGuid, DefaultSeparator )  {}
      
        public WithVersionControlPrefixStoragePathProvider(IStorageSchema storageSchema, Guid featureGuid, char pathSeparator )
        {
            mStorageSchema     = storageSchema;
            mFeatureGuid       = featureGuid;
            PathSeparator      = pathSeparator;
        }

        public string GetStoragePath(Guid itemGuid, StorageLocation storageLocation )
        {
            // The separator is used for both prefix joins and is also passed to the schema, so
            // changing PathSeparator keeps the whole path consistent.
            return $"{VersionControlRootFolder}{PathSeparator}{mFeatureGuid}{PathSeparator}{mStorageSchema.GetStoragePath(itemGuid, storageLocation, PathSeparator)}";
        }

        public string GetStoragePath( Guid itemGuid, Cryptography.SHA256Hash hash, StorageLocation storageLocation )
        {
            return $"{VersionControlRootFolder}{PathSeparator}{mFeatureGuid}{PathSeparator}{mStorageSchema.GetStoragePathForContent(itemGuid, hash, storageLocation, PathSeparator)}";
        }
    }
}
