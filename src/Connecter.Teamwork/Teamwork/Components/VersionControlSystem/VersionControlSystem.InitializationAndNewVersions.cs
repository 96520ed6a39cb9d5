/*
 * Sets the version-control status and storage provider for the active hosted workspace, and relays
 * the batch executor's action events to this object's own events. Once initialized, it serves
 * file-related requests: sharing a version's content, loading preview thumbnails, reporting file
 * content status, reading version comments and adding new versions. Thumbnail and content-status
 * requests each build a single action object and await it. New versions run as a batch through the
 * batch executor.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Serialization;
using Connecter.Threading;
using Sybelio.FileFormats.Substance;
using Sybelio.Graphics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using sybelio;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal partial class VersionControlSystem : IVersionControlSystem
	{
		/// <summary>
		/// Re-raises the batch executor's events with this instance as sender and the same
		/// arguments, so subscribers never handle the executor directly.
		/// </summary>
		private void OnBatchExecutorActionFinishedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e) => this.ActionFinished?.Invoke(this, e);
		private void OnBatchExecutorActionAvailableEventHandler(object sender, SingleValueEventArgs<IEnumerable<IVersionControlItemAction>> e) => this.ActionsAvailable?.Invoke(this, e);
		private void OnBatchExecutorActionsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<Guid>> e) => this.ActionsRemoved?.Invoke(this, e);

		#region - Update to latest warnings -

		private async Task InitializeInternalAsync()
		{
			var result = await this.mConnecterAppApi.GetVersionControlAsync((IHostedTeamworkWorkspace)this.mTeamworkModuleState.ActiveWorkspace).ConfigureAwait(false);

			// The switch has no default branch, so any other result status leaves Status and the
			// storage provider unchanged.
			switch (result.Status)
			{
				case GetVersionControlStatus.Available:
					this.Status = VersionControlSystemStatus.Available;
					// Only the Available case creates a storage provider, using the GUID and data
					// store info returned by the API.
					this.InitializeStorageProvider(result.VersionControlGuid, result.DataStoreInfo);
					break;
				case GetVersionControlStatus.NotAvailable:
					this.Status = VersionControlSystemStatus.NotAvailable;
					break;
				case GetVersionControlStatus.NoPermissions:
					this.Status = VersionControlSystemStatus.NoPermissions;
					break;
			}

			// Enabling depends on whether a storage provider exists after the switch, not on
			// Status itself.
			this.IsEnabled = (this.mStorageProvider != null);

			// The warning flag is copied from settings once here, so later settings changes are
			// not seen until initialization runs again.
			this.mShowUpdateToLatestVersionWarning = this.mSettingsProvider.ShowUpdateToLatestVersionWarning;
		}

		#endregion -----------------------

		#region - Meta utilities -

		private static Comment ToBusinessObject(VersionCommentEntity c) => new Comment(c.Guid, c.Publisher, c.Timestamp, c.Text);

		#endregion ---------------

		#region - Support for file related actions -

		public async Task<string> ShareContentAsync(IBaseItem item, IVersionDetails version)
		{
			// Returns null when the provider cannot share content, or when the version has no
			// preview.
			if (this.mStorageProvider.SupportsSharingContent)
			{
				var v = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().GetVersion(item.ID, version.VersionNumber)).ConfigureAwait(false);
				// Only the first preview is used, and its hash together with the version's storage
				// location identifies the content to share.
				var preview = v.Previews.FirstOrDefault();
				if (preview != null)
				{
					return await this.mStorageProvider.ShareContentAsync(item.Guid, preview.Hash, version.StorageLocation).ConfigureAwait(false);
				}
			}

			return null;
		}

		public async Task<BitmapSource> LoadDefaultVersionPreviewThumbnailAsync(IBaseItem item, CancellationToken cancellation)
		{
			var action = new LoadDefaultVersionPreviewThumbnailAction(this.mPreviewsGenerator, this.mItemPreviewsManager, new LoadDefaultVersionPreviewThumbnailActionParams(item, cancellation));
			return await action.ExecuteAsync().ConfigureAwait(false);
		}

		public async Task<FileContentStatusResult> GetFileContentStatusForItemAsync(IBaseItem item, GetFileContentStatusOptions options, CancellationToken cancellation)
		{
			var action = new GetFileContentStatusForItemAction(this.mFileSystem, this.mCachedFileInfoDataProvider, new GetFileContentStatusForItemActionParams(item, options, cancellation));
			return await action.ExecuteAsync().ConfigureAwait(false);
		}

		#endregion

		public async Task<IEnumerable<IComment>> GetCommentsAsync(IVersionDetails version)
		{
			var comments = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
				ctx => ctx.ItemVersionCommentsProvider().GetCommentsForVersionWithID(version.ID)).ConfigureAwait(false);

			// ToArray builds the comments once here, so callers can enumerate the result
			// repeatedly without running the projection again.
			return comments.Select(c => new Comment(c.Guid, c.Publisher, c.Timestamp, c.Text)).ToArray();
		}

		public async Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync(IEnumerable<ItemNewVersionContentSourcePair> items, string description, IEnumerable<Status> statuses,
			string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSource, IProgress<StoreFileContentProgressData> uploadProgress)
		{
			// Builds one action per item, and every action gets the same statuses, comment,
			// preview sources, description and progress reporter. ToArray creates all actions
			// before the batch starts.
			var actions = items.Select(i => this.CreateAddNewVersionAction(AddNewVersionTarget.ForItem(i.Item), i.ContentSource, statuses, comment, customPreviewSource, description, uploadProgress)).ToArray();

			// The batch executor runs the actions, and its action events reach subscribers through
			// the relay handlers above.
			return await this.mBatchExecutor.ExecuteAsync<AddNewVersionResult>(actions).ConfigureAwait(false);
		}
	}
}
