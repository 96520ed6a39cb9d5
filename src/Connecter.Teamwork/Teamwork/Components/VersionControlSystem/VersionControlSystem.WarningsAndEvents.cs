/*
 * Handles the version control system's user warnings and its reaction to workspace events. When a
 * new downloads folder is chosen, a warning appears if the folder lies inside the root
 * repositories. The path is stored in the field and the settings provider unless the user picks
 * another folder. Before assets are overwritten with their latest version, the user must confirm
 * unless that prompt was turned off. Item-removed events raised by this app instance are flattened
 * into their items, and each item's stored data is removed one at a time through a removal action.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal partial class VersionControlSystem : IVersionControlSystem
	{
        /// <summary>
        /// Being async void, any exception thrown here cannot reach a caller, so the whole body is
        /// wrapped and failures are only logged.
        /// </summary>
        private async void OnNewDirectoryPathChanged( DirectoryPath newDirectoryPath )
        {
            try
            {
                if ( this.mRootRepositoriesContainer.ContainsPath( newDirectoryPath ) )
                {
                    MessageDialogResult result = await this.mMessageDialog.ShowQuestionWithWarningAsync(
                        "This folder is contained in Connecter!\n" +
                        "Using it may cause issues if this is a folder that is synchronized\n" +
                        "with a storage like Google Drive, Dropbox, OneDrive or any other cloud storage",
                        "OK, Proceed", "Select a new folder" ).ConfigureAwait( continueOnCapturedContext: false );

                    // The "Select a new folder" button maps to No, which leaves both the field and
                    // the stored setting unchanged.
                    if ( result == MessageDialogResult.No )
                    {
                        return;
                    }
                }

                // The field and the setting are updated together so they stay in step.
                this.mVersionDownloadsDirectoryPath = newDirectoryPath;
                this.mSettingsProvider.VersionDownloadsDirectory = newDirectoryPath;
            }
            catch ( Exception e )
            {
	            Log.Error(e, "Error while updating directory path");
            }
        }

        private async Task<bool> ShowUpdateToLatestVersionWarningAsync(IEnumerable<IBaseItem> items)
        {
	        bool succeeded = true;

            // The dialog is skipped, returning true, when the warning is disabled or no item has a
            // file present on disk. An empty sequence therefore also returns true.
            if ( this.mShowUpdateToLatestVersionWarning && items.Any( i => !i.IsFileMissingInFS ) )
            {
	            MessageDialogResult result = await this.mMessageDialog.ShowAsync(
				    new MessageDialogOptions
				    {
					    MessageType = MessageDialogType.Question,
					    ButtonOptions = MessageDialogButtonOption.YesNo,
					    YesButtonCaption = "Continue",
					    NoButtonCaption = "Cancel",
					    Message = items.Count() == 1 ?
							    "This will replace the file content of the asset.\nThere’s no undo!" :
							    "This will replace the file content of the assets.\nThere’s no undo!",
					    FlagOptions = MessageDialogFlagOptions.DontShowAgain()
				    }
				).ConfigureAwait( continueOnCapturedContext: false );

			    // Flag carries the don't-show-again choice, so it is cleared in both the field and
			    // the settings, whichever button was pressed.
			    if ( result.Flag )
			    {
				    this.mShowUpdateToLatestVersionWarning = false;
				    this.mSettingsProvider.ShowUpdateToLatestVersionWarning = false;
			    }

			    // Any result other than Yes, such as No, counts as a cancel.
			    succeeded = result == MessageDialogResult.Yes;
            }

	        return succeeded;
        }

        private async void ProcessEvents(IEnumerable<WorkspaceEventData> eventDataList)
        {
            try
            {
                // Only events raised by this app instance are kept, and they are materialised so
                // that Any and the later enumeration do not re-run the query.
                var itemRemovedEvents = eventDataList
                    .Where(e => e.IsFromThisAppInstance)
                    .Select(e => e.Event)
                    .OfType<ItemsRemovedWorkspaceEvent>()
                    .ToArray();

                if ( itemRemovedEvents.Any() )
                {
                    // The field is read once into a local so the null check and the call use the
                    // same provider.
                    IStorageProvider storageProvider = this.mStorageProvider;

                    if ( storageProvider != null )
                    {
                        await this.RemoveStoredContentAsync( storageProvider, itemRemovedEvents ).ConfigureAwait( continueOnCapturedContext: false );
                    }
                }
            }
            catch ( Exception e )
            {
                Task.Run( () => Log.Error( e, "Error while processing events" ) );
            }
        }

	    private async Task RemoveStoredContentAsync(
			IStorageProvider storageProvider,
			ItemsRemovedWorkspaceEvent[] eventsToProcess
	    )
	    {
            // Items are removed sequentially, and the per-item catch lets one failure be logged
            // without stopping the rest.
            foreach (WorkspaceEventItemInfo item in eventsToProcess.SelectMany(e => e.Items))
            {
				try
				{
					await this.RemoveDataForItemAsync(storageProvider, item).ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (Exception e)
				{
					Log.Error(e, "Error while removing stored content for item {0}", item.Guid);
				}
			}
	    }

		private async Task RemoveDataForItemAsync(
			IStorageProvider storageProvider,
			WorkspaceEventItemInfo item
		)
		{
			// The action receives the item's Guid and the downloads directory path as read at
			// removal time.
			RemoveItemDataFromVersionControlAction action =
			    new RemoveItemDataFromVersionControlAction(
					mFileSystem, storageProvider, this.mWorkspaceServiceProvider,
				    new RemoveItemDataFromVersionControlActionParams(
					item.Guid.ToGuid(), this.VersionDownloadsDirectoryPath
				    )
			    );

		    await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
		}
	}
}
