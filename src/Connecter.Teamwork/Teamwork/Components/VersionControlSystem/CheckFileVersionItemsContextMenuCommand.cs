/*
 * Internal-only context-menu command that reports the version state of one item's file. It shows a
 * loading dialog, asks the version control system for the file's content status, and ends the
 * dialog with a message chosen by that status. Failures are logged; authentication failures get a
 * dedicated error dialog, and any other failure gets a generic one.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class CheckFileVersionItemsContextMenuCommand
        : VCSItemsContextMenuCommandBase
    {
        private const string AuthenticationErrorMessage = "Error while authenticating to Dropbox\n\nCheck that Connecter still has access";
        private const string Title = "(DEV) Check Version";

        /// <summary>
        /// Sorts this entry with the other version-control commands, at the highest priority value.
        /// </summary>
        public override double OrderingPriority => double.MaxValue;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.VersionControl;

        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        public CheckFileVersionItemsContextMenuCommand(IMessageDialog messageDialog, IVersionControlSystem versionControlSystem, ILoadingDialogPresenterService loadingDialogPresenterService)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mLoadingDialogPresenter = loadingDialogPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (IsAvailable(ctx))
            {
                return CommandStatus.Enabled(Title);
            }

            return CommandStatus.NotAvailable;
        }
        
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Acts on the first selected entry; GetStatus enables the command only when a single
            // item is targeted.
            var item = ctx.SelectedItems.First().Result;
            CheckFileVersion(item);
        }

        private bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return false;
            }
            
            // Unlike the add-variant command, no permission or missing-file check is made, since
            // this only reads status.
            return ctx.TargetsSingleItem && ctx.Target.Item.HasVersions();
        }

        private async void CheckFileVersion(IBaseItem item)
        {
            // ConfigureAwait(false) lets the rest of the method continue off the calling context,
            // so the dialog calls below must not depend on the UI thread.
            var loading = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Checking version...").ConfigureAwait(false);
            
            try
            {
                var result = await mVersionControlSystem.GetFileContentStatusForItemAsync(item).ConfigureAwait(false);

                // A status without a case here sets no message; the dialog is still stopped by the
                // finally block.
                switch (result.Status)
                {
                    case FileContentStatus.NotVersioned:
                        loading.StopLoadingAsync("File is not versioned");
                        break;
                    case FileContentStatus.ContentModified:
                        loading.StopLoadingAsync("File is modified");
                        break;
                    case FileContentStatus.LatestVersion:
                    {
                        var version = result.Version;
                        
                        // For LatestVersion, the number shown is the version the file is at.
                        loading.StopLoadingAsync($"Rev: {version.VersionNumber}");
                        break;
                    }

                    case FileContentStatus.MissingContent:
                        loading.StopLoadingAsync("Missing content");
                        break;
                    case FileContentStatus.OlderVersion:
                    {
                        var version = result.Version;
                        // For OlderVersion, the number is the latest version, not the one on disk.
                        loading.StopLoadingAsync($"Latest Rev: {version.VersionNumber}");
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                // Swallows the exception, so nothing escapes this async void method.
                HandleException(exp, "Error while checking version");
            }
            finally
            {
                // Runs after both the success and error paths, so on error the loading dialog
                // closes without a status message.
                loading.StopLoadingAsync();
            }
        }

        /// <summary>
        /// Logs every failure first, then picks the dialog: an AuthenticationException gets the
        /// dedicated message, and anything else gets the caller's text.
        /// </summary>
        private void HandleException(Exception ex, string errorMessage)
        {
            sybelio.Diagnostics.Log.Error(ex, errorMessage);
            
            if (ex is AuthenticationException)
            {
                HandleAuthenticationException();
            }
            else
            {
                mMessageDialog.ShowErrorAsync(errorMessage);
            }
        }

        /// <summary>
        /// Being async void, this method has its own catch, and any failure of the error dialog is
        /// only logged.
        /// </summary>
        private async void HandleAuthenticationException()
        {
            try
            {
                await mMessageDialog.ShowErrorAsync(AuthenticationErrorMessage).ConfigureAwait(false);
            }
            catch (Exception exp)
            {
                sybelio.Diagnostics.Log.Error(exp, "Error while handling authentication error");
            }
        }
    }
}
