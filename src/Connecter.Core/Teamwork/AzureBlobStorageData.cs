/*
 * Bundles an access token, a storage account name and a container name for blob storage; all three
 * are set only in the constructor and read-only afterwards.
 */
namespace Connecter.Teamwork
{
    public class AzureBlobStorageData
    {
        public AzureBlobStorageData(string accessToken, string storageAccountName, string containerName)
        {
            AccessToken = accessToken;
            StorageAccountName = storageAccountName;
            ContainerName = containerName;
        }

        public string AccessToken { get; private set; }
        public string StorageAccountName { get; private set; }
        public string ContainerName { get; private set; }
    }
}
