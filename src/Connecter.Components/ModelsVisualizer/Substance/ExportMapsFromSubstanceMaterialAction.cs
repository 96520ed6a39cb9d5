/*
 * Renders a Substance material's output images and writes the selected ones as image files. The
 * images use the pixel format, size and parameters from the settings. Each image is kept only if
 * its output type matches an active channel. It is then given a file name that does not clash with
 * existing files, converted to a bitmap and saved in the chosen format. Progress, success and
 * failure are reported through the popup queue.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Sybelio.FileFormats.Substance;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	internal class ExportMapsFromSubstanceMaterialAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ExportMapsFromSubstanceMaterialActionParams mParams;

		internal ExportMpasFromSbsarSettings Settings
		{
			get
			{
				return this.mParams.Settings;
			}
		}

		public ExportMapsFromSubstanceMaterialAction(IFileSystem fileSystem, IPopupNotificationsQueue popupNotificationsQueue, ExportMapsFromSubstanceMaterialActionParams prms)
		{
			this.mFileSystem = fileSystem;
			this.mPopupNotificationsQueue = popupNotificationsQueue;
			this.mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			try
			{
				this.mPopupNotificationsQueue.PushNotification("Exporting maps...");
				var ouptutImages = await this.GetOutputImagesAsync().ConfigureAwait(false);
				// The counter is shared by reference across all images in one run, so collision
				// suffixes keep rising rather than restarting for each image.
				int uniqueId = 1;
				foreach (var image in ouptutImages.Images)
				{
					if (ShouldExportImage(image))
					{
						ExportImage(image, ref uniqueId);
					}
					
				}
				// This is reported after the loop even when the filter kept no images.
				this.mPopupNotificationsQueue.PushNotification("Maps exported successfully");
			}
			catch (Exception ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while exporing maps");
				this.mPopupNotificationsQueue.PushNotification("Exporting maps failed");
			}
		}

		private Task<GetOutputImagesResult> GetOutputImagesAsync()
		{
			return SbsarService.GetOutputImagesAsync(this.mParams.FilePath, this.mParams.Material, this.Settings.PixelFormat, this.Settings.Size, this.Settings.Parameters);
		}

		private bool ShouldExportImage(SBSOutputImage image)
		{
			var channels = this.mParams.Settings.Channels;
			// With no channel parameters there is nothing to filter on, so every rendered image is
			// exported.
			if (channels.ParametersCount == 0)
			{
				return true;
			}

			// Channel display names are mapped to output type names, and an image is kept only if
			// its output type name is in that set. The set is rebuilt for each image.
			var outputTypesToExport = channels.EnumerateActiveChannelsDescriptors().Select(d => d.GetOutputTypeNameFromDisplayName()).ToHashSet();
			return outputTypesToExport.Contains(image.Output.Type.Name);
		}

		private void ExportImage(SBSOutputImage image, ref int uniqueId)
		{
			var imageFilePath = this.GetImageFilePath(image, ref uniqueId);
			this.SaveOutputImageToFile(image, imageFilePath);
		}

		private FilePath GetImageFilePath(SBSOutputImage image, ref int uniqueId)
		{
			var imageFilePath = this.Settings.DirectoryPath.GetFilePath(this.GetFileName(image), this.Settings.Format.GetAssociatedExtension());
			var baseFilePath = imageFilePath;
			// Each candidate is built from the base path, not the last candidate. For example, if
			// the base file exists, the counter goes from 1 to 2 and "__2" is appended to the file
			// name. If that also exists, "__3" is tried next, and later images continue from the
			// last number used.
			while (this.mFileSystem.FileExists(imageFilePath))
			{
				imageFilePath = baseFilePath.AppendToFileName(string.Format("__{0}", ++uniqueId));
			}
			return imageFilePath;
		}

		private void SaveOutputImageToFile(SBSOutputImage image, FilePath imageFilePath)
		{
			BitmapSource imageSource = null;
			// The same PixelFormat was passed to the renderer in GetOutputImagesAsync, so the raw
			// pixel buffer is read with the matching 8-bit or 16-bit RGBA factory.
			switch (this.Settings.PixelFormat)
			{
				case ExportPixelFormat.RGBA8:
					imageSource = BitmapSourceFactory.FromRgba8bppPixels(image.Pixels, image.Width, image.Height);
					break;
				case ExportPixelFormat.RGBA16:
					imageSource = BitmapSourceFactory.FromRgba16bppPixels(image.Pixels, image.Width, image.Height);
					break;
			}
			// The bitmap is written through the file system abstraction, using the format and
			// extension chosen in the settings.
			imageSource.Save(this.mFileSystem, imageFilePath, this.Settings.Format, BitmapSourceSaveQuality.VeryHigh);
		}

		private string GetFileName(SBSOutputImage image)
		{
			// The name joins the source file's name without its extension, an underscore and the
			// output type, all lower-cased. For example, Brick.sbsar gives a name starting with
			// "brick_".
			return string.Format("{0}_{1}", this.mParams.FilePath.FileName.NameWithoutExtension, image.Output.Type).ToLower();
		}
	}
}
