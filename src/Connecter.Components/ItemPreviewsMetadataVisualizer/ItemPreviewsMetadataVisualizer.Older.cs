/*
 * A tool plugin that shows the custom image previews of the first selected item in an info dialog.
 * Run takes the first selected item, shows a prompt if nothing is selected, and otherwise shows
 * the text built by BuildPreviewMetadataText. Any exception is logged instead of being thrown to
 * the caller. For each custom preview the text gives its file name, its directory (wrapped by
 * GetDirectoryPath) and whether the file is missing from the injected file system.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.ItemPreviewsMetadataVisualizer
{
    class ItemPreviewsMetadataVisualizer : ToolPluginBase
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;

        [ImportingConstructor]
        public ItemPreviewsMetadataVisualizer(sybelio.IO.IFileSystem fileSystem, IMessageDialog messageDialog, ICurrentStateService currentStateService)
            : base("(INT) Previews Metadata Tool")
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mCurrentStateService = currentStateService;
        }
        public override void Run()
        {
            try
            {
                // Only the first selected item is used; FirstOrDefault yields null when the
                // selection is empty.
                IBaseItem item = mCurrentStateService.ItemsSelection.GetSelectedItems().FirstOrDefault();
                if (item == null)
                {
                    mMessageDialog.ShowInfo("Select file first");
                    return;
                }

                mMessageDialog.ShowInfo(BuildPreviewMetadataText(item));
            }
            catch (Exception e)
            {
                // The log message names the tool by its runtime type name, and the user sees no
                // dialog for the failure.
                Log.Error(e, "Error while running tool {0}", GetType().Name);
            }
        }

        private string BuildPreviewMetadataText(IBaseItem item)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("File: '{0}'", item.FileName);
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
                // Previews that do not implement ICustomImagePreview are skipped, so only custom
                // previews get a section.
                foreach (ICustomImagePreview preview in item.GetImagePreviews().OfType<ICustomImagePreview>())
                {
                    FilePath filePath = preview.FilePath;
                    builder.AppendLine();
                    builder.AppendLine();
                    builder.AppendFormat("Name: {0}", filePath.FileName);
                    builder.AppendLine();
                    builder.AppendFormat("Directory: {0}", GetDirectoryPath(filePath));
                    builder.AppendLine();
                    // Prints True when no file exists at the preview's full path, as checked
                    // through mFileSystem.
                    builder.AppendFormat("Is Missing In File System: {0}", !mFileSystem.FileExists(filePath.FullPath));
                }
            }
            return builder.ToString();
        }

        private string GetDirectoryPath(FilePath filePath)
        {
            // Long directories are split once after the 50th character. For example, a
            // 70-character path becomes its first 50 characters, a newline, then the other 20. A
            // path of 50 or fewer characters is returned unchanged.
            if (filePath.DirectoryPath.FullPath.Length > 50)
            {
                return string.Format("{0}\n{1}", filePath.DirectoryPath.FullPath.Substring(0, 50), filePath.DirectoryPath.FullPath.Substring(50));
            }

            return filePath.DirectoryPath.FullPath;
        }
    }
}
