/*
 * Opens the edit flow for one studio in the preview-with-studio generation view. It is enabled
 * only when the parent is not loading and exactly one selected studio is user added. On execution
 * it checks permission and the selection again before passing that studio to the application
 * service. As with adding, it hides the parent window during the awaited edit and restores it in a
 * finally block. A catch shows the window, queues an unexpected-error notification and logs the
 * exception.
 */
using Connecter.Services;
using Connecter.ViewModels;
using sybelio.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class EditStudioCommand : ViewModelCommand
    {
        #region Fields
        /// <summary>
        /// Parent view model that provides the services, the loading flag and the StudiosInternal
        /// list whose IsSelected flags drive both enabling and execution.
        /// </summary>
        private readonly PreviewWithStudioGenerationViewModel mParent;
        #endregion

        private IMessageDialog MessageDialog { get { return this.mParent.MessageDialog; } }
        private IPermissionsManager PermissionsManager { get { return this.mParent.PermissionsManager; } }
        private IPopupNotificationsQueue PopupNotificationsQueue { get { return this.mParent.PopupNotificationsQueue; } }

        private IPreviewStudiosApplicationService PreviewStudiosApplicationService { get { return this.mParent.PreviewStudiosApplicationService; } }

        #region Construction
        public EditStudioCommand(PreviewWithStudioGenerationViewModel parent, Double orderingPriodiry)
            : base("EDIT STUDIO", true)
        {
            this.mParent = parent;
            this.mOrderingPriority = orderingPriodiry;

            this.mIsEnabled = false;
            IconConfiguration = new IconConfiguration("EditDescriptionIconGeometry", Double.NaN, Double.NaN, 0, 0);
        }
        #endregion

        #region ViewModelCommand Implementation
        protected override void OnRefreshProperties()
        {
            // Re-evaluated on each property refresh; for example, two selected studios, or one
            // selected studio that is not user added, leave the command disabled.
            IsEnabled = !this.mParent.IsLoading && this.CanUpdateStudio();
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

                // Reads the selection again at execution time instead of relying on the state seen
                // when IsEnabled was last computed.
                var selectedStudios = this.mParent.StudiosInternal.Where(s => s.IsSelected).Select(s => s.Studio).ToArray();

                // Only one selected studio.
                if (selectedStudios.Length != 1)
                    return;

                this.mParent.HideWindow();

                try
                {
                    await PreviewStudiosApplicationService.EditStudioAsync(selectedStudios.First());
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

                Task.Run(() => Log.Error(ex, "Error while eecuting command"));
            }
        }
        #endregion

        /// <summary>
        /// True only for exactly one selected entry whose studio has IsUserAdded set; no selection
        /// or a multi-selection returns false.
        /// </summary>
        private Boolean CanUpdateStudio()
        {
            var studios = this.mParent.StudiosInternal.Where(s => s.IsSelected).ToArray();

            // Only a single user added studio can be edited.
            return studios.Length == 1 && studios.First().Studio.IsUserAdded;
        }
    }
}
