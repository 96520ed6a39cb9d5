
/*
 * Holds a file extension with an enabled flag that raises change notifications, and adds a Remove
 * command for extensions the user has added. Each instance keeps a reference to the owning file
 * types settings view model, which the custom subclasses call back into to remove themselves.
 */
namespace Connecter.ViewModels
{
    internal class FiletypeViewModel : BaseViewModel
    {
        protected ApplicationSettingsFiletypesViewModel mContainingVM;

        protected readonly string mExtension;
        protected bool mIsEnabled;

        public string Extension => mExtension;

        public bool IsEnabled
        {
            get => mIsEnabled;
            set
            {
                // Returning early on an unchanged value avoids a change notification when a
                // binding writes the same value back.
                if (mIsEnabled == value)
                    return;

                mIsEnabled = value;
                OnPropertyChanged(() => IsEnabled);

                OnIsEnabledChanged(value);
            }
        }

        private void OnIsEnabledChanged(bool newValue)
        {
        }

        public FiletypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
        {
            mExtension = ext;
            mContainingVM = containingVM;
        }
    }


    internal abstract class CustomFiletypeViewModelBase : FiletypeViewModel
    {

        private readonly sybelio.Presentation.WPF.Commands.DelegateCommand mRemoveCommand;

        public System.Windows.Input.ICommand RemoveCommand => mRemoveCommand;

        protected abstract void RemoveAction();
        protected virtual bool CanRemove() => true;

        public CustomFiletypeViewModelBase(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
            // RemoveAction and CanRemove dispatch virtually, so the command runs the subclass
            // overrides. CanRemove returns true unless a subclass overrides it.
            mRemoveCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(RemoveAction, CanRemove);
        }
    }
}
