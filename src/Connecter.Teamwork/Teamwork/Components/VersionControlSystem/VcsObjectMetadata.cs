/*
 * Data holder that names a storage provider plus any object that provider attaches; the
 * parameterless constructor and public setters let a serializer create and fill it.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class VcsObjectMetadata
    {
        public string StorageProvider { get; set; }
        public object AttachedDataFromStorageProvider { get; set; }

        public VcsObjectMetadata() { }
        public VcsObjectMetadata(string storageProvider,
            object attachedDataFromStorageProvider = null)
        {
            StorageProvider = storageProvider;
            AttachedDataFromStorageProvider = attachedDataFromStorageProvider;
        }
    }
}
