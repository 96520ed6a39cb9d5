/*
 * Adds an internal tool that lets a user open the integration message log in the viewer or dump it
 * to a text file. Run shows a two-button dialog. View Log hands the logger to the presenter
 * service. Dump Log goes through OnLogAsync, which checks that the log has messages, builds the
 * text on a worker thread and passes it to the folder-and-write step. Receiving
 * HideInternalFeaturesMessage marks the plugin NotAvailable, and nothing here sets it back.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Connecter.Components.MessageLogViewer;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal class MessageLogViewerToolPlugin : IntegrationPluginBase
    {
        private const string Title = "(INT) Integration Log Viewer";

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IIntegrationMessageLogger mIntegrationMessageLogger;
        private readonly IMessageLogViewerPresenterService mMessageLogViewerPresenterService;

        public MessageLogViewerToolPlugin(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            IMultiButtonDialog multiButtonDialog,
            IFolderBrowserDialog folderBrowserDialog,
            IIntegrationMessageLogger integrationMessageLogger,
            IMessageLogViewerPresenterService messageLogViewerPresenterService)
            : base(Title, PluginAvailability.Enabled, double.MaxValue)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mMultiButtonDialog = multiButtonDialog;
            mFolderBrowserDialog = folderBrowserDialog;
            mIntegrationMessageLogger = integrationMessageLogger;
            mMessageLogViewerPresenterService = messageLogViewerPresenterService;
            // Because the handler is registered in the constructor, the hide message is handled
            // for the plugin's whole lifetime, even before Run is called.
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            var dialogOptions = new MultiButtonDialogOptions {Caption = Title};
            dialogOptions.AddButtons(
                new ButtonInfo("View Log", () => ViewLog(), true),
                new ButtonInfo("Dump Log", () => DumpLogAsync()));
            // The dialog task is not awaited, so Run returns as soon as the dialog is started.
            mMultiButtonDialog.ShowDialogAsync(dialogOptions);
        }

        private void ViewLog()
        {
            mMessageLogViewerPresenterService.ShowAsync(mIntegrationMessageLogger);
        }

        private Task DumpLogAsync()
        {
            // The text is built before the folder prompt, so the dump holds the messages that were
            // present when the button was clicked.
            return OnLogAsync(async messageText =>
            {
                var path = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder");
                // An empty path means no folder was chosen; in that case nothing is written and
                // Explorer is not opened.
                if (path.IsNotNullOrEmpty())
                {
                    var filePath = path.GetFilePath("integration_messages.txt");
                    mFileSystem.WriteDataToFile(filePath, messageText);
                    WindowsUtils.OpenDirectoryInExplorer(path.FullPath);
                }
            });
        }

        private async Task OnLogAsync(Func<string, Task> actionAsync)
        {
            try
            {
                // An empty log shows an info dialog instead of running the action. Errors from
                // building the text or from the action are caught below and shown in an error
                // dialog.
                if (mIntegrationMessageLogger.Messages.Any() == false)
                {
                    mMessageDialog.ShowInfoAsync("No messages logged");
                    return;
                }
                var messageText = await BuildMessageTextAsync();
                await actionAsync(messageText);
            }
            catch (Exception exc)
            {
                mMessageDialog.ShowErrorAsync(exc.Message);
            }
        }

        private Task<string> BuildMessageTextAsync()
        {
            return Task.Run(() =>
            {
                var sb = new StringBuilder();
                foreach (var message in mIntegrationMessageLogger.Messages)
                {
                    // Each entry becomes a time-only line, the raw message and a blank line, so
                    // two messages yield six lines.
                    sb.AppendLine(message.LoggedAt.ToLongTimeString());
                    sb.AppendLine(message.Message);
                    sb.AppendLine();
                }
                return sb.ToString();
            });
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            Availability = PluginAvailability.NotAvailable;
        }
    }
}
