/*
 * Describes where a workspace keeps its data: a private constructor fixes the store kind, and each
 * static factory pairs that kind with the one payload it needs, an access token, a local directory
 * or a provider-specific storage object. Callers read Type first to know which payload property
 * holds a value; the others stay null. Setters are private, so the chosen store cannot be changed
 * from outside the class.
 */
using System;
using Connecter.IO;

namespace Connecter.Teamwork
{
    public class WorkspaceDataStoreInfo
    {
        public static WorkspaceDataStoreInfo Dropbox(String accessToken)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.Dropbox)
                       {
                           AccessToken = accessToken
                       };
        }

        public static WorkspaceDataStoreInfo OneDrive(String accessToken)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.OneDrive)
                       {
                           AccessToken = accessToken
                       };
        }

        /// <summary>
        /// Unlike Dropbox and OneDrive, the token is not kept in AccessToken but wrapped with the
        /// folder id in GoogleDriveStorgeData, whose constructor takes the folder id first.
        /// </summary>
        public static WorkspaceDataStoreInfo GoogleDrive(String accessToken, String folderId)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.GoogleDrive)
                       {
                           GoogleDriveStorgeData = new GoogleDriveStorgeData(folderId, accessToken)
                       };
        }

        /// <summary>
        /// Stores the passed object as is; a null argument is not rejected and leaves every payload
        /// null.
        /// </summary>
        public static WorkspaceDataStoreInfo AzureBlobStore(AzureBlobStorageData azureBlobStorageData)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.AzureBlobStore)
                       {
                           AzureBlobStorageData = azureBlobStorageData
                       };
        }

        public static WorkspaceDataStoreInfo GoogleObjectStorage(GoogleObjectStorageData googleObjectStorageData)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.GoogleObjectStore)
            {
                GoogleObjectStorageData = googleObjectStorageData
            };
        }

        public static WorkspaceDataStoreInfo AmazonS3(AWSStorageData storageData)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.AmazonS3)
            {
                AWSStorageData = storageData
            };
        }

        public static WorkspaceDataStoreInfo Local(DirectoryPath localDirectoryPath)
        {
            return new WorkspaceDataStoreInfo(WorkspaceDataStoreType.Local)
            {
                LocalDirectoryPath = localDirectoryPath
            };
        }

        /// <summary>
        /// Discriminator for the payload properties below; for example Type AmazonS3 means only
        /// AWSStorageData was set by the factory.
        /// </summary>
        public WorkspaceDataStoreType Type { get; private set; }
        public String AccessToken { get; private set; }
        public DirectoryPath LocalDirectoryPath { get; private set; }
        public GoogleObjectStorageData GoogleObjectStorageData { get; private set; }
        public GoogleDriveStorgeData GoogleDriveStorgeData { get; private set; }
        public AzureBlobStorageData AzureBlobStorageData { get; private set; }
        public AWSStorageData AWSStorageData { get; private set; }

        private WorkspaceDataStoreInfo(WorkspaceDataStoreType type)
        {
            Type = type;
        }
    }
}
