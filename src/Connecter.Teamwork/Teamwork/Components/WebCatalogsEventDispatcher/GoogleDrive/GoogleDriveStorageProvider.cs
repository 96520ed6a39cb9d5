/*
 * Adapts the Google Drive API to the storage-provider interface. Each string path becomes a
 * resource path, and every call passes no listing options. Downloads ask for no compression.
 * Uploads turn the byte array into a memory stream, which is disposed once the API call finishes.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Teamwork.Components.VersionControlSystem.Google.Drive;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.GoogleDrive
{
	class GoogleDriveStorageProvider : IStorageProvider
	{
		private readonly GoogleDriveApi mApi;

		public GoogleDriveStorageProvider(IConnecterAppApi connecterAppApi, IHostedTeamworkWorkspace hostedTeamworkWorkspace, GoogleDriveStorgeData googleDriveStorgeData)
		{
			// The app's refresh method becomes the API's callback.
			this.mApi = new GoogleDriveApi(hostedTeamworkWorkspace, googleDriveStorgeData, connecterAppApi.RefreshWebCatalogsAccessTokenAsync);
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return this.mApi.DeleteFolderAsync(new WebResourcePath(folderPath), ListDriveItemsOptions.None);
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			return this.mApi.DownloadFileAsync(
				new WebResourcePath(filePath),
				CompressionServices.NoCompression,
				ListDriveItemsOptions.None);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			return mApi.ShareFileAsync(new WebResourcePath(filePath), ListDriveItemsOptions.None);
		}

		public async Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			using (MemoryStream content = data.ToMemoryStream())
			{
				// ConfigureAwait(false) lets the continuation, which only disposes the stream, run
				// off the caller's context.
				await mApi.UploadFileAsync(new WebResourcePath(filePath), content, ListDriveItemsOptions.None).ConfigureAwait(false);
			}
		}
	}
}
