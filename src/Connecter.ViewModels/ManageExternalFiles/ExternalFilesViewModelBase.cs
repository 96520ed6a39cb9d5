using sybelio.ComponentModel;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Base class for page internal viewmodels.
    /// </summary>
    internal abstract class ExternalFilesViewModelBase : BaseViewModel
    {
        // Reference to the parent view.
        protected readonly ManageExternalFilesMainViewModel mParent;

        // Whether this viewmodel is currently the active one.
        private bool mIsActive;

        /// <summary>
        /// Returns the menu in which the viewmodel is available.
        /// </summary>
        public abstract ExternalFilesMenu Menu { get; }

        /// <summary>
        /// This method is called by the parent viewmodel when this
        /// viewmodel instance is activated into ActiveViewModel property.
        /// </summary>
        protected abstract void OnActivated();

        /// <summary>
        /// This method is called by the parent viewmodel when this
        /// viewmodel instance is deactivated.
        /// </summary>
        protected abstract void OnDeactivated();

        /// <summary>
        /// Initialises a new instance of the <see cref="ExternalFilesViewModelBase"/> class.
        /// </summary>
        /// <param name="parent">Parent viewmodel instance.</param>
        protected ExternalFilesViewModelBase(ManageExternalFilesMainViewModel parent)
        {
            mParent = parent;
            // The handler is never removed, so the parent keeps this view model alive for as long
            // as the parent lives.
            mParent.PropertyChanged += OnParentPropertyChangedEventHandler;
        }

        /// <summary>
        /// This method is called when the parent's propert changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event args.</param>
        private void OnParentPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ActiveMenu changes matter; every other property change is ignored.
            if (e.PropertyName == nameof(ManageExternalFilesMainViewModel.ActiveMenu))
            {
                // Activation is only raised when the menu changes to this view model's own menu.
                if (mParent.ActiveMenu == this.Menu)
                {
                    mIsActive = true;
                    OnActivated();
                }
                else if (mIsActive)
                {
                    mIsActive = false;
                    OnDeactivated();
                }
            }
        }
    }
}
