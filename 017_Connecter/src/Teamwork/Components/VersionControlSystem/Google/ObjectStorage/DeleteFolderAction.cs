using System;
using System.Net;
using System.Threading.Tasks;
using Connecter.Teamwork.Components;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
	/// <summary>
	/// Deletes a folder by deleting each stored object listed under its path, one request at a
	/// time, so a failure stops the remaining deletes.
	/// </summary>
	internal class DeleteFolderAction
	{
		readonly GoogleObjectStorageApi mApi;
		readonly GoogleObjectStoreUrlProvider mUrlProvider;
		readonly IRequestService mRequestService;
		readonly IWebRequestFactory mWebRequestFactory;
		readonly DeleteFolderActionParams mParams;

		public DeleteFolderAction(
			GoogleObjectStorageApi api,
			GoogleObjectStoreUrlProvider urlProvider,
			IRequestService requestService,
			IWebRequestFactory webRequestFactory,
			DeleteFolderActionParams prms)
		{
			mApi = api;
			mUrlProvider = urlProvider;
			mRequestService = requestService;
			mWebRequestFactory = webRequestFactory;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			// Only the objects in this single listing result are deleted.
			var objects = await mApi.ListObjectsAsync(mParams.FolderPath.FullPath).ConfigureAwait(false);

			foreach (var obj in objects.Items)
			{
				// Deletes run sequentially; an exception from one object ends the loop and
				// propagates to the caller.
				await TryDeleteBlobAsync(obj).ConfigureAwait(false);
			}
		}

		private async Task TryDeleteBlobAsync(StoreObject obj) => 
			await mRequestService.MakeRequestAsync(async () =>
			{
				var request = mWebRequestFactory.CreateDeleteRequestWithAuthorization(
					mUrlProvider.GetObjectUrl(new Connecter.WebFilePath(obj.Name)),
					mRequestService.GetBearerTokenAuthHeaderValue());
				await request.SendAsync().ConfigureAwait(false);

			}, httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw()).ConfigureAwait(false);
	}
}
