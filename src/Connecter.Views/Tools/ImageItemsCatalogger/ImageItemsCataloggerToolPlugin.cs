/*
 * A tool plugin that opens the window for turning image keywords into tags, guarded by permission
 * checks and an optional info dialog. Initialize subscribes to the cataloging started and finished
 * events on the message bus and caches the info-dialog setting. Those two event handlers maintain
 * the running flag and the cancellation source, and Run reads them. If cataloging is running, Run
 * asks the user whether to stop it. It then checks both permissions, shows the info dialog if it
 * is enabled, and opens the window modally.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Common;
using Connecter.Extensibility;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Model;
using Connecter.Services;
using Connecter.Views.ImageItemsCatalogger;
using System.Windows;

namespace Connecter.Tools.ImageItemsCatalogger
{
    /// <summary>
    /// With NonShared, each import gets its own instance. The running state is therefore seen only
    /// by the instance whose Initialize registered the handlers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    class ImageItemsCataloggerToolPlugin : ToolPluginBase
    {
        #region Constants

        const string StartToolInfoMessage = "This tool extracts image assets keywords and use them to create new tags.\nNewly created tags are added to an “Imported Keywords” parent tag.\nImage assets with extracted keywords will be tagged accordingly.";

        #endregion Constants

        #region Instance Fields

        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IImageItemsCataloggerSettingsProvider mSettingsProvider;

        /// <summary>
        /// This is read once in Initialize. It is also cleared locally when the user opts out, even
        /// if saving that choice fails.
        /// </summary>
        private bool mShowInfoDialogWhenStartingTool;
        private bool mIsCatalogingRunning;
        /// <summary>
        /// Published in ImagesCatalogingStarted and cleared on ImagesCatalogingFinished. This class
        /// only ever cancels it; it never creates it.
        /// </summary>
        private CancellationTokenSource mRunninCatalogingCancellationTokenSource;

        #endregion Instance Fields

        #region Constructors

        [ImportingConstructor]
        public ImageItemsCataloggerToolPlugin(IMessageDialog messageDialog, IPermissionsManager permissionsManager, IImageItemsCataloggerSettingsProvider settingsProvider)
            : base(displayname: "Tags from Keywords", availability: PluginAvailability.Enabled, group: ToolPluginGroups.Group2, orderingpriority: 30)
        {
            mMessageDialog = messageDialog;
            mPermissionsManager = permissionsManager;
            mSettingsProvider = settingsProvider;
        }

        #endregion Constructors

        #region Properties

        #endregion Properties

        #region ToolPluginBase Members

        public override PluginInitResult Initialize()
        {
            // These registrations must happen before Run. Otherwise mIsCatalogingRunning never
            // turns true, and Run never offers to stop a running job.
            MessageBus.RegisterEventHandler<ImagesCatalogingStarted>(OnImagesCatalogingStartedDomainEventHandler);
            MessageBus.RegisterEventHandler<ImagesCatalogingFinished>(OnImagesCatalogingFinishedDomainEventHandler);

            mShowInfoDialogWhenStartingTool = mSettingsProvider.ShowInfoDialogWhenStartingTool;

            return PluginInitResult.Keep;
        }

        async public override void Run()
        {
            if (mIsCatalogingRunning)
            {
                var result = await mMessageDialog.ShowQuestionWithWarningAsync("Importing keywords is running", "OK", "Stop");

                // A No result cancels the running job and then falls through to the checks below,
                // so the window can open again right away. Any other result leaves the job running
                // and exits.
                if (result == MessageDialogResult.No)
                {
                    CancelCataloging();
                }
                else
                {
                    return;
                }
            }

            // Both permissions are required. Adding items to tags is checked first, so a user who
            // lacks both sees only this message.
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.AddItemsToTag))
            {
                await mMessageDialog.ShowInfoAsync("You don't have permissions to add items to tags");
            }
            else if (!mPermissionsManager.HasPermissionsFor(TagPermissions.AddTag))
            {
                await mMessageDialog.ShowInfoAsync("You don't have permissions to add new tags");
            }
            else
            {
                await ShowInfoDialogIfNecessaryAsync();
                ShowDialog();
            }
        }

        #endregion ToolPluginBase Members

        async private Task ShowInfoDialogIfNecessaryAsync()
        {
            if (mShowInfoDialogWhenStartingTool)
            {
                var result = await mMessageDialog.ShowInfoWithDontShowAgainAsync(StartToolInfoMessage, "Got it", "Don't show again");

                // When the result's Flag is set, the opt-out is both persisted and applied to this
                // instance.
                if (result.Flag)
                {
                    // Any failure while saving is swallowed. The dialog then stays hidden only for
                    // this instance and may show again the next time the setting is read.
                    try
                    {
                        mSettingsProvider.ShowInfoDialogWhenStartingTool = false;
                    }
                    catch (Exception) { }

                    mShowInfoDialogWhenStartingTool = false;
                }
            }
        }

        void ShowDialog()
        {
            var window = new ImageItemsCataloggerWindow()
            {
                Owner = Application.Current.MainWindow
            };

            // This blocks until the window closes, so the awaited Run does not finish before then.
            window.ShowDialog();
        }

        void CancelCataloging()
        {
            // After cancelling, the reference is cleared, so a repeated call does nothing.
            // mIsCatalogingRunning stays true until the finished event arrives.
            if (mRunninCatalogingCancellationTokenSource != null)
            {
                mRunninCatalogingCancellationTokenSource.Cancel();
                mRunninCatalogingCancellationTokenSource = null;
            }
        }

        void OnImagesCatalogingStartedDomainEventHandler(ImagesCatalogingStarted e)
        {
            mIsCatalogingRunning = true;
            mRunninCatalogingCancellationTokenSource = e.CancellationTokenSource;
        }

        void OnImagesCatalogingFinishedDomainEventHandler(ImagesCatalogingFinished e)
        {
            mIsCatalogingRunning = false;
            mRunninCatalogingCancellationTokenSource = null;
        }
    }
}
