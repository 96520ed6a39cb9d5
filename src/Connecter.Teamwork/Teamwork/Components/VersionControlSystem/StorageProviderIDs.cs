namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Holds names of the storage providers which is used as IDs to identify a particular StorageProvider
    /// by <see cref="IStorageProviderManager.GetCreateFactory"/> method and DataTransferObject
    /// </summary>
    internal static class StorageProviderIDs
    {
        /// <summary>
        /// These strings identify the storage provider when a factory is chosen and in transferred
        /// data, so changing a value stops saved providers from being found.
        /// </summary>
        public const string Dropbox = "Dropbox";
        public const string InFolder = "InFolder";
    }
}
