/*
 * Adapts the string-path storage interface to the Google object storage API, turning each path
 * string into a typed web path and passing every call straight through to that API.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher.GoogleObjectStorage
{
	/// <summary>
	/// Same path mapping as the S3 provider: directory paths for folders, file paths for files, no
	/// compression.
	/// </summary>
	class GoogleObjectStorageProvider : IStorageProvider
	{
		private readonly GoogleObjectStorageApi mApi;

		public GoogleObjectStorageProvider(IConnecterAppApi connecterAppApi,
			IHostedTeamworkWorkspace hostedTeamworkWorkspace,
			GoogleObjectStorageData googleObjectStorageData)
		{
			// The app API's web-catalogs token refresh method is passed in as a callback, so this
			// class never holds or renews the credentials itself.
			this.mApi = new GoogleObjectStorageApi(hostedTeamworkWorkspace, googleObjectStorageData, connecterAppApi.RefreshWebCatalogsAccessTokenAsync);
		}

		public Task DeleteFolderAsync(string folderPath)
		{
			return this.mApi.DeleteFolderAsync(WebDirectoryPath.Create(folderPath));
		}

		public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
		{
			// No decompression is applied, which matches uploads storing the bytes uncompressed.
			return this.mApi.DownloadFileAsync(WebFilePath.Create(filePath), CompressionServices.NoCompression);
		}

		public Task<string> ShareFileAsync(string filePath)
		{
			return mApi.ShareFileAsync(WebFilePath.Create(filePath));
		}

		public async Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation)
		{
			// The stream is disposed only after the awaited upload completes, so the API can read
			// the whole buffer first.
			using (MemoryStream stream = data.ToMemoryStream())
			{
				await mApi.UploadFileAsync(WebFilePath.Create(filePath), stream, CompressionServices.NoCompression);
			}
		}
	}
}
