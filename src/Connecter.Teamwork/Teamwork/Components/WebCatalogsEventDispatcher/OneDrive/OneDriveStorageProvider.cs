/*
 * Adapts the OneDrive API to the storage-provider interface. Paths go through the resource-path
 * factory, downloads and uploads request no compression, and folder deletion uses the API's
 * generic item delete. Uploads turn the byte array into a memory stream, which is disposed after
 * the awaited call.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.AzureAD;
using Connecter.Authentication;
using Connecter.Compression;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.OneDrive
{
	class OneDriveStorageProvider : IStorageProvider
	{
		private readonly IOneDriveApi mOneDriveApi;

		public OneDriveStorageProvider(IConnecterAppApi connecterAppApi, IHostedTeamworkWorkspace hostedTeamworkWorkspace, string accessToken)
		{
			// The raw token is wrapped in access-token data with a null second value, and the
			// app's refresh method becomes the API's callback.
			this.mOneDriveApi = new OneDriveApi(hostedTeamworkWorkspace, new AccessTokenData(accessToken, null), connecterAppApi.RefreshWebCatalogsAccessTokenAsync);
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return this.mOneDriveApi.DeleteItemAsync(WebResourcePath.Create(folderPath));
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			return mOneDriveApi.DownloadFileAsync(WebResourcePath.Create(filePath), CompressionServices.NoCompression);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			return mOneDriveApi.ShareFileAsync(WebResourcePath.Create(filePath));
		}

		public async Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			using (MemoryStream stream = data.ToMemoryStream())
			{
				await mOneDriveApi.UploadFileAsync(stream, WebResourcePath.Create(filePath), CompressionServices.NoCompression);
			}
		}
	}
}
