/*
 * Builds the REST URLs for one blob container, either on a public storage account or on a local
 * Azurite emulator. The container base URL is fixed at construction. Container-level URLs add
 * query parameters to it, and blob URLs add a path segment.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{ 
    internal class AzureBlobStoreUrlProvider
    {
        private const string PublicApiBaseUrlFormat = "https://{0}.blob.core.windows.net/{1}";
        private const string LocalTestContainerUrl = @"https://127.0.0.1:10000/devstoreaccount1/mycontainer";
        
        private readonly string mContainerUrl;
        private readonly string mContainerBaseUrl;

        /// <summary>
        /// Provides a container on a local storage simulator (Azurite), to test outside a real
        /// Azure BlobStore service.
        /// </summary>
        public static AzureBlobStoreUrlProvider AzuriteTestContainer()
        {
            return new AzureBlobStoreUrlProvider(LocalTestContainerUrl);
        }

        public static AzureBlobStoreUrlProvider PublicApi(string storageAccountName, string containerName)
        {
            return new AzureBlobStoreUrlProvider(string.Format(PublicApiBaseUrlFormat, storageAccountName, containerName));
        }

        public AzureBlobStoreUrlProvider(string containerBaseUrl)
        {
            mContainerBaseUrl = containerBaseUrl;
            // Since this URL already holds a '?', the container-level URLs derived from it append
            // further parameters with '&'.
            mContainerUrl = mContainerBaseUrl + "?restype=container";
        }

        public string GetContainerUrl()
        {
            return mContainerUrl;
        }

        public string GetListBlobsInContainerUrl(string prefix)
        {
            // Example: prefix "a/" gives ".../docs?restype=container&comp=list&prefix=a/". The
            // prefix is inserted exactly as given.
            return string.Format("{0}&comp=list&prefix={1}", mContainerUrl, prefix);
        }

        public string GetBlobUrl(WebFilePath blobName)
        {
            // Uses the base URL without the container query, so "f.txt" gives ".../docs/f.txt".
            return string.Format("{0}/{1}", mContainerBaseUrl, blobName);
        }

        public string GetBlobMetadataUrl(WebFilePath blobName)
        {
            // Blob URLs carry no query yet, so the metadata parameter starts with '?'.
            return string.Format("{0}?comp=metadata", GetBlobUrl(blobName));
        }
    }
}
