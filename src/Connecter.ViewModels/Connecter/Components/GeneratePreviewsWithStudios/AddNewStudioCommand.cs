/*
 * Runs the "add studio" action for the preview-with-studio generation view. It takes its services
 * and loading state from the parent view model and stays disabled while the parent is loading. On
 * execution it checks the studio management permission, then hands off to the studio application
 * service. The parent window is hidden during the add operation and shown again whether it
 * completes or throws.
 */
using Connecter.Services;
using Connecter.ViewModels;
using sybelio.Diagnostics;
using System;
using System.Threading.Tasks;
using Connecter.Model;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class AddNewStudioCommand : ViewModelCommand
    {
        #region Fields
        /// <summary>
        /// Parent view model that supplies every service this command uses and whose window is
        /// hidden and restored around execution.
        /// </summary>
        private readonly PreviewWithStudioGenerationViewModel mParent;
        #endregion

        private IMessageDialog MessageDialog { get { return this.mParent.MessageDialog; } }
        private IPermissionsManager PermissionsManager { get { return this.mParent.PermissionsManager; } }
        private IPopupNotificationsQueue PopupNotificationsQueue { get { return this.mParent.PopupNotificationsQueue; } }

        private IPreviewStudiosApplicationService PreviewStudiosApplicationService { get { return this.mParent.PreviewStudiosApplicationService; } }

        #region Construction
        public AddNewStudioCommand(PreviewWithStudioGenerationViewModel parent , Double orderingPriodiry)
            : base("ADD STUDIO", true)
        {
            this.mParent = parent;
            this.mOrderingPriority = orderingPriodiry;

            // Starts disabled; OnRefreshProperties enables it once the parent reports it is no
            // longer loading.
            this.mIsEnabled = false;

            this.Tooltip = "Add your custom studio scenes with specific asset preview setups.";
            IconConfiguration = new IconConfiguration("PlusIconGeometry", Double.NaN, Double.NaN, 0, 0);
        }
        #endregion

        #region ViewModelCommand Implementation
        protected override void OnRefreshProperties()
        {
            IsEnabled = !this.mParent.IsLoading;
        }

        protected override async void Execute()
        {
            try
            {
                // Can't execute?
                if (!this.PermissionsManager.HasPermissionsFor(ItemPermissions.GenerateCustomPreviews.AddAndManagePreviewStudios))
                {
                    this.MessageDialog.ShowInsufficientPermissionsAync();
                    return;
                }

                // Hidden before the awaited call, so the add flow runs without the parent window
                // on screen; the finally block below restores it.
                this.mParent.HideWindow();

                try
                {
                    await PreviewStudiosApplicationService.AddNewStudioAsync(null);
                }
                finally
                {
                    this.mParent.ShowWindow();
                }
            }
            catch (Exception ex)
            {
                // Show the window.
                this.mParent.ShowWindow();

                // Unexpected error occured.
                this.PopupNotificationsQueue.PushUnexpectedErrorOccured();

                // The error is logged on a thread-pool task that is not awaited, after the window
                // and the notification have been handled.
                Task.Run(() => Log.Error(ex, "Error while eecuting command"));
            }
        }
        #endregion
    }
}
