/*
 * Adapts Azure Blob Storage to the storage-provider interface. Downloads, uploads and folder
 * deletes go through the blob API, with paths wrapped in its file or directory types. Sharing
 * instead builds the blob address locally from the account name, container name and path, without
 * calling the service.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Teamwork.Components.VersionControlSystem.Azure;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.AzureBlobStorage
{
	class AzureBlobStorageProvider : IStorageProvider
	{
		private readonly AzureBlobStoreApi mAzureApi;
		/// <summary>
		/// The container and account names are copied out of the storage data only to build share
		/// addresses.
		/// </summary>
		private readonly string mContainerName;
		private readonly string mStorageAccountName;

		public AzureBlobStorageProvider(IConnecterAppApi connecterAppApi, IHostedTeamworkWorkspace hostedTeamworkWorkspace, AzureBlobStorageData azureBlobStorageData)
		{
			this.mAzureApi = new AzureBlobStoreApi(hostedTeamworkWorkspace,
				azureBlobStorageData,
				connecterAppApi.RefreshWebCatalogsAccessTokenAsync);

			this.mContainerName = azureBlobStorageData.ContainerName;
			this.mStorageAccountName = azureBlobStorageData.StorageAccountName;
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			return mAzureApi.DownloadFileAsync(WebFilePath.Create(filePath));
		}

		public Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			return mAzureApi.UploadFileAsync(WebFilePath.Create(filePath), data);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			// Returns an already completed task, and the path is formatted through the path type's
			// string form.
			return Task.FromResult($"https://{mStorageAccountName}.blob.core.windows.net/{mContainerName}/{WebFilePath.Create(filePath)}");
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return mAzureApi.DeleteFolderAsync(WebDirectoryPath.Create(folderPath));
		}
	}
}
