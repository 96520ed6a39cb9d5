/*
 * Exports the texture maps of the first material in a Substance archive, after the user confirms
 * export settings in a dialog. ExecuteAsync first checks that the archive's content is on disk,
 * then reads the material, fills a settings object from it, shows that object in the settings
 * dialog and, on OK, hands material and settings to ExportMapsFromSubstanceMaterialAction. Any
 * exception thrown along this chain is logged and shown as a popup instead of being rethrown to
 * the caller.
 */
using Sybelio.FileFormats.Substance;
using Connecter.IO;
using Connecter.Services;
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.IO;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	/// <summary>
	/// This action will export the image maps from the first material of a substance archive, using the given parameters.
	/// </summary>
	internal class ExportMapsFromSbsarFileWithParamsAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsDialog mSettingsDialog;
		private readonly IFileContentService mFileContentService;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ExportMapsFromSbsarFileWithParamsActionParams mParams;

		/// <summary>
		/// Assigned only when the user confirms the dialog, just before the export starts; if the
		/// user cancels, no material is found or an error occurs first, it keeps its default value.
		/// </summary>
		public DirectoryPath ExportDirectoryPath { get; private set; }

		public ExportMapsFromSbsarFileWithParamsAction( IFileSystem fileSystem, ISettingsDialog settingsDialog, IFileContentService fileContentService,
			IPopupNotificationsQueue popupNotificationsQueue, ExportMapsFromSbsarFileWithParamsActionParams prms )
		{
			mFileSystem = fileSystem;
			mSettingsDialog = settingsDialog;
			mFileContentService = fileContentService;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			try
			{
				//Check if file is available for reading
				bool fileCanBeAccessed = await (mFileContentService.IsContentAvailableOnDiskAsync( mParams.FilePath )).ConfigureAwait( false );
				// When the content is not on disk, the archive is never opened and only an error
				// popup is shown.
				if (fileCanBeAccessed)
				{
					//Get the Substance material selected
					var material = await GetMaterialAsync().ConfigureAwait( false );

					//If found, export the maps of the material
					if (material != null)
					{
						await ExportMapsFromMaterialAsync( material ).ConfigureAwait( false );
					}
				}
				else
				{
					mPopupNotificationsQueue.PushErrorNotification( "The content of the asset is not available on disk" );
				}
			}
			catch (Exception ex)
			{
				Log.Error( ex, "Error while exporing maps" );
				mPopupNotificationsQueue.PushNotification( "Exporting maps failed" );
			}
		}

		private async Task<SBSMaterialMetadata> GetMaterialAsync()
		{
            var reader = new SBSARFileReader();
            var mats = await reader.GetMaterialsAsync( mParams.FilePath.FullPath, SBSMaterialOptions.IncludeAllValues, System.Threading.CancellationToken.None ).ConfigureAwait( false );
            // Only the first material is used; an archive with no materials yields null, which
            // ExecuteAsync treats as nothing to export, without showing any message.
            return mats.FirstOrDefault();
        }

		private async Task ExportMapsFromMaterialAsync( SBSMaterialMetadata material )
		{
			// With no initial destination given, the dialog starts in the archive's own folder.
			DirectoryPath defaultDestDir = mParams.InitialDestDirectoryPath.IsNotNullOrEmpty() ? mParams.InitialDestDirectoryPath : mParams.FilePath.DirectoryPath;
			var settings = new ExportMpasFromSbsarSettings( defaultDestDir );
			// The channel settings are filled from the material before the dialog is shown, so the
			// user sees values taken from it.
			SbsarService.FillChannelsParameters( material, settings.Channels, Double.MaxValue );
			var options = new SettingsDialogOptions( settings )
			{
				Title = "Export PBR Textures",
				OKButtonCaption = "EXPORT",
				CancelButtonCaption = "CANCEL"
			};
			var optionsResult = await mSettingsDialog.ShowDialogAsync( options ).ConfigureAwait( false );

			// Any other choice ends the action without exporting and without a message.
			if (optionsResult.UserChoice == DialogUserChoice.OK)
			{
				await ExportMapsAsync( material, settings ).ConfigureAwait( false );
			}
		}

		private async Task ExportMapsAsync( SBSMaterialMetadata material, ExportMpasFromSbsarSettings settings )
		{
			ExportDirectoryPath = settings.DirectoryPath;
			// The caller's parameters are applied only after the dialog closes, so they are never
			// shown in the dialog.
			settings.Parameters.AddOrUpdateParametersFrom( mParams.Parameters );
			var action = new ExportMapsFromSubstanceMaterialAction( mFileSystem, mPopupNotificationsQueue, new ExportMapsFromSubstanceMaterialActionParams(
				mParams.FilePath, material, settings ) );
			await action.ExecuteAsync().ConfigureAwait( false );
		}
	}
}
