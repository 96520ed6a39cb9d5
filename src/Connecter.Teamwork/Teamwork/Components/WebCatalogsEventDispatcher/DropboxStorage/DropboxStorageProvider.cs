/*
 * Adapts the Dropbox API to the storage-provider interface by passing each call straight through
 * with the raw string path. Unlike the other providers, it takes an access token string and passes
 * the cancellation token on to uploads.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.DropboxStorage
{
	class DropboxStorageProvider : IStorageProvider
	{
		private readonly DropboxApi mDropboxApi;

		public DropboxStorageProvider(IConnecterAppApi connecterAppApi, IHostedTeamworkWorkspace hostedTeamworkWorkspace, string accessToken)
		{
			// The app's refresh method becomes the API's callback, alongside the initial token.
			this.mDropboxApi = new DropboxApi(hostedTeamworkWorkspace, accessToken, connecterAppApi.RefreshWebCatalogsAccessTokenAsync);
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			return this.mDropboxApi.DownloadFileAsync(filePath);
		}

		public Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			return this.mDropboxApi.UploadFileAsync(filePath, data, cancellation);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			return mDropboxApi.ShareFileAsync(filePath);
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return mDropboxApi.DeleteFolderAsync(folderPath);
		}
	}
}
