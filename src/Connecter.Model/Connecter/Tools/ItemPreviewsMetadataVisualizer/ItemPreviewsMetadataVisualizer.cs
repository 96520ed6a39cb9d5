/*
 * Shows a message describing the custom image previews of the first selected item. Run takes the
 * first item from the current selection, builds the text and sends it as an info message through
 * the mediator. The text gives the file name and preview count, then the name, directory and
 * on-disk presence of each custom image preview. Any exception thrown along the way is logged
 * instead of being shown.
 */
using sybelio.IO;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Model;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Tools.ItemPreviewsMetadataVisualizer
{
	internal class ItemPreviewsMetadataVisualizer : ToolPluginBase
	{
		private readonly IFileSystem mFileSystem;
		private readonly IMessageMediator mMessageMediator;
		private readonly ICurrentStateService mCurrentStateService;

		[ImportingConstructor]
		public ItemPreviewsMetadataVisualizer(IFileSystem fileSystem, IMessageMediator messageMediator, ICurrentStateService currentStateService)
			: base("Previews Metadata Tool", PluginAvailability.Enabled)
		{
			mFileSystem = fileSystem;
			mMessageMediator = messageMediator;
			mCurrentStateService = currentStateService;
		}

		public override void Run()
		{
			try
			{
				// Only the first selected item is described, and any further selected items are
				// ignored.
				var selected = mCurrentStateService.ItemsSelection.GetSelectedItems().FirstOrDefault();
				if (selected == null)
				{
					mMessageMediator.SendShowInfoMessage("Select file first");
					return;
				}
				mMessageMediator.SendShowInfoMessage(BuildPreviewMetadataText(selected));
			}
			catch (System.Exception e)
			{
				// Failures are only written to the log, so the user sees no message when building
				// the text throws.
				Log.Error(e, "Error while running tool {0}", GetType().Name);
			}
		}

		private string BuildPreviewMetadataText(IBaseItem item)
		{
			var builder = new StringBuilder();
			builder.AppendFormat("File: '{0}'", item.FileName);
			
			// When the count is zero the previews are never enumerated, so the cast to
			// IContainsPreviews is only reached for items that report at least one custom preview.
			if (item.CustomPreviewsCount == 0)
			{
				builder.AppendLine();
				builder.AppendLine();
				builder.Append("No custom previews available");
			}
			else
			{
				builder.AppendLine();
				builder.AppendFormat("Custom Previews: {0}", item.CustomPreviewsCount);

				// Only previews of type ICustomImagePreview are listed, while the count line above
				// comes from CustomPreviewsCount.
				var imagePreviews = ((IContainsPreviews) item).GetImagePreviews().OfType<ICustomImagePreview>();

				foreach (var imagePreview in imagePreviews)
				{
					var previewFilePath = imagePreview.FilePath;

					builder.AppendLine();
					builder.AppendLine();

					builder.AppendFormat("Name: {0}", previewFilePath.FileName);

					builder.AppendLine();
					builder.AppendFormat("Directory: {0}", GetDirectoryPath(previewFilePath));

					builder.AppendLine();
					// The FileExists result is negated, so "True" means the preview file was not
					// found at its full path.
					builder.AppendFormat("Is Missing In File System: {0}", !mFileSystem.FileExists(previewFilePath.FullPath));
				}	
			}

			return builder.ToString();
		}

		private string GetDirectoryPath(FilePath filePath)
		{
			// Long directories get a single break, so a 70-character path shows 50 characters, a
			// newline, then the last 20, and a 120-character path shows lines of 50 and 70.
			if (filePath.DirectoryPath.FullPath.Length > 50)
			{
				return string.Format("{0}\n{1}", filePath.DirectoryPath.FullPath.Substring(0, 50),
					filePath.DirectoryPath.FullPath.Substring(50));
			}
			return filePath.DirectoryPath.FullPath;
		}
	}
}
