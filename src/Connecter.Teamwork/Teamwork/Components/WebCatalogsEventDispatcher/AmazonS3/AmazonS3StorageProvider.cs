/*
 * Adapts the Amazon S3 API to the storage-provider interface, so web-catalog code can delete
 * folders and download, share or upload files by plain string paths. Each method wraps its path in
 * the API's file or directory path type and passes it on. Downloads and uploads request no
 * compression.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Teamwork.Components.VersionControlSystem.AmazonS3;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.AmazonS3
{
	class AmazonS3StorageProvider : IStorageProvider
	{
		private readonly AmazonS3Api mApi;

		public AmazonS3StorageProvider(IConnecterAppApi connecterAppApi, IHostedTeamworkWorkspace hostedTeamworkWorkspace, AWSStorageData storageData)
		{
			// The app's web-catalog token refresh method is passed to the API as a callback.
			this.mApi = new AmazonS3Api(hostedTeamworkWorkspace, storageData, connecterAppApi.RefreshWebCatalogsAccessTokenAsync);
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return this.mApi.DeleteFolderAsync(WebDirectoryPath.Create(folderPath));
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			return this.mApi.DownloadFileAsync(
				WebFilePath.Create(filePath),
				CompressionServices.NoCompression);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			return this.mApi.ShareFileAsync(WebFilePath.Create(filePath));
		}

		public async Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			// The stream is disposed only after the awaited upload completes.
			using (MemoryStream content = data.ToMemoryStream())
			{
				await this.mApi.UploadFileAsync(WebFilePath.Create(filePath), content, CompressionServices.NoCompression);
			}
		}
	}
}
