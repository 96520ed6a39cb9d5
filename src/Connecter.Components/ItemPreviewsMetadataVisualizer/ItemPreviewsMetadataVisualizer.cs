/*
 * Provides an internal tool that describes the first selected item: its file name and, for each
 * custom preview, the file name, the directory and whether the file is absent from disk. Run reads
 * the selection and reports through the message dialog, BuildPreviewMetadataText assembles the
 * text, and GetDirectoryPath wraps long directory paths. The tool makes itself unavailable when a
 * HideInternalFeaturesMessage arrives on the message bus.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.ItemPreviewsMetadataVisualizer
{
    internal class ItemPreviewsMetadataVisualizer : ToolPluginBase
    {
        #region Instance Fields

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;

        #endregion

        [ImportingConstructor]
        public ItemPreviewsMetadataVisualizer(IFileSystem fileSystem, IMessageDialog messageDialog,
            ICurrentStateService currentStateService)
            : base("(INT) Previews Metadata Tool", PluginAvailability.Enabled)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mCurrentStateService = currentStateService;

            // Registered at construction, so the tool reacts to a hide message sent any time after
            // it is created.
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            try
            {
                // Only the first selected item is described; with several selected, the rest are
                // ignored.
                var item = mCurrentStateService.ItemsSelection.GetSelectedItems().FirstOrDefault();
                if (item == null)
                {
                    mMessageDialog.ShowInfo("Select file first");
                    return;
                }

                mMessageDialog.ShowInfo(BuildPreviewMetadataText(item));
            }
            catch (Exception ex)
            {
                // Failures are logged under the plugin's type name and are not shown to the user.
                Log.Error(ex, "Error while running tool {0}", GetType().Name);
            }
        }

        private string BuildPreviewMetadataText(IBaseItem item)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("File: '{0}'", item.FileName);

            // Zero previews yields the file line, one blank line, then the notice.
            if (item.CustomPreviewsCount == 0)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.Append("No custom previews available");
                return sb.ToString();
            }

            sb.AppendLine();
            sb.AppendFormat("Custom Previews: {0}", item.CustomPreviewsCount);

            // The count above comes from CustomPreviewsCount, while this loop lists only previews
            // of type ICustomImagePreview, each block preceded by a blank line.
            foreach (var customPreview in item.GetImagePreviews().OfType<ICustomImagePreview>())
            {
                var previesFilePath = customPreview.FilePath;

                sb.AppendLine();
                sb.AppendLine();
                sb.AppendFormat("Name: {0}", previesFilePath.FileName);
                sb.AppendLine();
                sb.AppendFormat("Directory: {0}", GetDirectoryPath(previesFilePath));
                sb.AppendLine();
                sb.AppendFormat("Is Missing In File System: {0}", !mFileSystem.FileExists(previesFilePath.FullPath));
            }

            return sb.ToString();
        }

        private string GetDirectoryPath(FilePath filePath)
        {
            // Paths over 50 characters are split once after the 50th: a 70-character path becomes
            // 50 characters, a newline, then 20; a 120-character path gives 50 then 70.
            if (filePath.DirectoryPath.FullPath.Length > 50)
            {
                return string.Format("{0}\n{1}", filePath.DirectoryPath.FullPath.Substring(0, 50),
                    filePath.DirectoryPath.FullPath.Substring(50));
            }
            return filePath.DirectoryPath.FullPath;
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            Availability = PluginAvailability.NotAvailable;
        }
    }
}
