/*
 * Opens the modal auto-assign previews window from the tools menu, after guarding against a run
 * already in progress and checking tag permissions. Initialize subscribes two message-bus handlers
 * that record whether an auto-assign action is running and hold its cancellation source, and it
 * caches the "show info dialog" setting. Run reads that shared state: if a run is active, the user
 * may stop it or leave it alone. It then requires two permissions, shows the start-up explanation
 * unless it has been turned off, and opens the window. Initialize must run before Run, or the
 * cached setting stays at its default of true.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Diagnostics;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Services;
using Connecter.Views.AutoAssignPreviews_v2;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// NonShared gives each import its own instance, so the running flag and cached setting belong
    /// to this instance only.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    internal class AutoAssignToolPlugin_v2 : ToolPluginBase
    {
        private const string StartToolInfoMessage = "This tool assigns to 3d and other asset image files as custom previews.\nAll you need is to add an asset and its preview. The tool will then figure out the\nmatching pattern to process your other assets and authomatically assign previews to\nassets that follow that matching pattern.";
            
        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IAutoAssignSettingsProvider mSettingsProvider;

        /// <summary>
        /// Set only by the started and finished bus handlers; Run reads it but never writes it.
        /// </summary>
        private bool mIsCatalogingRunning;
        private System.Threading.CancellationTokenSource mRunninCatalogingCancellationTokenSource;

        /// <summary>
        /// Defaults to true, so the info dialog appears if Run is called before Initialize loads
        /// the stored setting.
        /// </summary>
        private bool mShowInfoDialogWhenStartingTool = true;

        [ImportingConstructor]
        public AutoAssignToolPlugin_v2(IMessageDialog messageDialog, IPermissionsManager permissionsManager, IAutoAssignSettingsProvider settingsProvider)
            : base("Auto-assign Previews", PluginAvailability.Enabled, ToolPluginGroups.Group2, 10)
        {
            mMessageDialog = messageDialog;
            mPermissionsManager = permissionsManager;
            mSettingsProvider = settingsProvider;
        }

        public override PluginInitResult Initialize()
        {
            // These subscriptions are the only source of the running state and cancellation source
            // used by Run and CancelAction.
            MessageBus.RegisterEventHandler<AutoAssignPreviewsActionStarted>(OnAutoAssignPreviewsActionStartedDomainEventHandler);
            MessageBus.RegisterEventHandler<AutoAssignPreviewsActionFinished>(OnAutoAssignPreviewsActionFinishedDomainEventHandler);

            mShowInfoDialogWhenStartingTool = mSettingsProvider.ShowInfoDialogWhenStartingTool;
            return PluginInitResult.Keep;
        }

        /// <summary>
        /// Async void: the caller gets control back at the first await and cannot observe
        /// completion.
        /// </summary>
        public override async void Run()
        {
            if (mIsCatalogingRunning)
            {
                var result = await mMessageDialog.ShowQuestionWithWarningAsync("Auto-assign Previews is running", "OK", "Stop");
                // A No result cancels the running action and then falls through to the permission
                // checks, so the window opens again. Any other result leaves the run going and
                // returns.
                if (result == MessageDialogResult.No)
                {
                    CancelAction();
                }
                else
                {
                    return;
                }
            }

            // Both permissions are needed, and the first one missing ends Run with its own
            // message.
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.AddItemsToTag))
            {
                await mMessageDialog.ShowInfoAsync("You don't have permissions to add items to tags");
                return;
            }
            if (!mPermissionsManager.HasPermissionsFor(TagPermissions.AddTag))
            {
                await mMessageDialog.ShowInfoAsync("You don't have permissions to add new tags");
                return;
            }

            await ShowInfoDialogIfNecessaryAsync();

            ShowDialog();
        }

        private void ShowDialog()
        {
            var window = new AutoAssignPreviewsWindow_v2() { Owner = System.Windows.Application.Current.MainWindow };
            window.ShowDialog();
        }

        private async Task ShowInfoDialogIfNecessaryAsync()
        {
            if (mShowInfoDialogWhenStartingTool)
            {
                var result = await mMessageDialog.ShowInfoWithDontShowAgainAsync(StartToolInfoMessage, "Got it", "Don't show again");
                // Flag is set when the user picks "Don't show again". The setting is then
                // persisted and the cached field cleared.
                if (result.Flag)
                {
                    try
                    {
                        // A failure to persist is swallowed. The field below is still cleared, so
                        // this instance stops showing the dialog even if the setting was not
                        // saved.
                        mSettingsProvider.ShowInfoDialogWhenStartingTool = false;
                    }
                    catch(Exception)
                    {
                        //ignore
                    }
                    mShowInfoDialogWhenStartingTool = false;
                }
            }
        }

        private void CancelAction()
        {
            // Null when no run has been reported or after the finished event, so Stop then does
            // nothing.
            if (mRunninCatalogingCancellationTokenSource != null)
            {
                mRunninCatalogingCancellationTokenSource.Cancel();
            }
        }

        private void OnAutoAssignPreviewsActionStartedDomainEventHandler(AutoAssignPreviewsActionStarted e)
        {
            mIsCatalogingRunning = true;
            mRunninCatalogingCancellationTokenSource = e.CancellationTokenSource;
        }

        private void OnAutoAssignPreviewsActionFinishedDomainEventHandler(AutoAssignPreviewsActionFinished e)
        {
            mIsCatalogingRunning = false;
            mRunninCatalogingCancellationTokenSource = null;
        }
    }
}
