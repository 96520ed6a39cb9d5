/*
 * Exports texture maps from a .sbsar file after the user confirms settings in a dialog. It first
 * checks that the asset's content is on disk. It then reads the first material and fills a
 * settings object with that material's channels. The settings are shown in a dialog, and on OK the
 * material and the edited settings go to ExportMapsFromSubstanceMaterialAction, which does the
 * rendering and writing. Errors in these steps are logged and reported through the popup
 * notification queue.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Sybelio;
using Sybelio.FileFormats.Substance;
using sybelio.IO;
using Connecter.Services;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	internal class ExportMapsFromSbsarFileAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly Services.ISettingsDialog mSettingsDialog;
		private readonly IFileContentService mFileContentService;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ExportMapsFromSbsarFileActionParams mParams;

		/// <summary>
		/// Holds the directory the user confirmed in the dialog. It is assigned just before the
		/// export starts, so it keeps that value even if the export then fails. It stays unset when
		/// the content is missing, there is no material or the dialog is cancelled.
		/// </summary>
		public DirectoryPath ExportDirectoryPath { get; private set; }

		public ExportMapsFromSbsarFileAction(IFileSystem fileSystem, Services.ISettingsDialog settingsDialog, IFileContentService fileContentService, IPopupNotificationsQueue popupNotificationsQueue, ExportMapsFromSbsarFileActionParams prms)
		{
			this.mFileSystem = fileSystem;
			this.mSettingsDialog = settingsDialog;
			this.mFileContentService = fileContentService;
			this.mPopupNotificationsQueue = popupNotificationsQueue;
			this.mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			try
			{
				// The availability check must come first, because the file is read from its full
				// path on disk. When the content is not there, only an error notification is shown
				// and nothing is read.
				var isContentOnDisk = await this.mFileContentService.IsContentAvailableOnDiskAsync(this.mParams.FilePath).ConfigureAwait(false);
				if (isContentOnDisk)
				{
					var material = await GetMaterialAsync().ConfigureAwait(false);
					// A file with no materials gives null here, and the action then ends with no
					// dialog and no notification.
					if (material != null)
					{
						await ExportMapsFromMaterialAsync(material).ConfigureAwait(false);
					}
				}
				else
				{
					this.mPopupNotificationsQueue.PushErrorNotification("The content of the asset is not available on disk");
				}
			}
			catch (Exception ex)
			{
				// The export action catches its own errors. This handler therefore covers failures
				// in the availability check, the file read and the dialog.
				sybelio.Diagnostics.Log.Error(ex, "Error while exporing maps");
				this.mPopupNotificationsQueue.PushNotification("Exporting maps failed");
			}
		}

		private async Task<SBSMaterialMetadata> GetMaterialAsync()
		{
			var reader = new SBSARFileReader();

			var materials = await reader.GetMaterialsAsync(this.mParams.FilePath.FullPath).ConfigureAwait(false);
			// Only the first material is used and any others are ignored. FirstOrDefault yields
			// null for an empty list.
			return materials.FirstOrDefault();
		}

		private async Task ExportMapsFromMaterialAsync(SBSMaterialMetadata material)
		{
			// If no starting directory was given, the dialog opens on the folder that contains the
			// .sbsar file.
			var initialDestDirectoryPath = this.mParams.InitialDestDirectoryPath.IsNotNullOrEmpty() ? this.mParams.InitialDestDirectoryPath : this.mParams.FilePath.DirectoryPath;

			var settings = new ExportMpasFromSbsarSettings(initialDestDirectoryPath);
			// The same settings instance is edited by the dialog and later drives the export. Its
			// channels are filled from the material so the user can pick which maps to write.
			SbsarService.FillChannelsParameters(material, settings.Channels, double.MaxValue);

			var options = new Services.SettingsDialogOptions(settings)
			{
				Title = "Export PBR Textures",
				OKButtonCaption = "EXPORT",
				CancelButtonCaption = "CANCEL"
			};

			var dialogResult = await this.mSettingsDialog.ShowDialogAsync(options).ConfigureAwait(false);
			// Any choice other than OK ends the action without exporting.
			if(dialogResult.UserChoice == Services.DialogUserChoice.OK)
			{
				await ExportMapsAsync(material, settings).ConfigureAwait(false);
			}
		}

		private async Task ExportMapsAsync(SBSMaterialMetadata material, ExportMpasFromSbsarSettings settings)
		{ 
			this.ExportDirectoryPath = settings.DirectoryPath;

			var action = new ExportMapsFromSubstanceMaterialAction(this.mFileSystem, this.mPopupNotificationsQueue, new ExportMapsFromSubstanceMaterialActionParams(this.mParams.FilePath, material, settings));
			await action.ExecuteAsync().ConfigureAwait(false);
		}
	}
}
