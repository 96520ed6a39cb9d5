/*
 * Shared base for the auto-assign dialogs. It owns one close-window request, exposes it through
 * IAutoAssignPreviewsViewModel, and lets derived view models ask their window to close through
 * RaiseCloseWindowRequest.
 */
using Connecter.ViewModels;

namespace Connecter.ViewModels
{
    internal abstract class AutoAssignPreviewsViewModelBase : BaseViewModel, IAutoAssignPreviewsViewModel
    {
        public IViewModelRequest CloseWindowRequest => mCloseWindowRequest;

        private readonly ViewModelRequest mCloseWindowRequest;

        protected AutoAssignPreviewsViewModelBase()
        {
            mCloseWindowRequest = new ViewModelRequest(this);
        }

        protected void RaiseCloseWindowRequest()
        {
            mCloseWindowRequest.Raise();
        }
    }
}
