/*
 * Deletes the objects stored under a folder path in Google object storage by listing the folder
 * and sending one authorized delete request per listed object name. Each delete runs through the
 * request service with an error handler, so a missing object is tolerated while other failures
 * propagate out of ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Connecter.Teamwork.Components;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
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
			// The folder is listed again after each pass until no objects remain under it, or
			// until a listing holds only objects already tried. An empty listing has null Items.
			var triedNames = new HashSet<string>();
			bool anyListed;
			do
			{
				anyListed = false;
				var objects = await mApi.ListObjectsAsync(mParams.FolderPath.FullPath).ConfigureAwait(false);
				if (!objects.HasItems)
					break;

				foreach (var obj in objects.Items)
				{
					// Add returns false for an already tried name, which is then skipped; without
					// this, a listing that keeps returning the same name would never end the loop.
					if (!triedNames.Add(obj.Name))
						continue;
					anyListed = true;
					await TryDeleteBlobAsync(obj).ConfigureAwait(false);
				}
			} while (anyListed);
		}

		/// <summary>
		/// A not-found status means the object is already gone, so it is not raised; any other
		/// failing status is thrown.
		/// </summary>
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
