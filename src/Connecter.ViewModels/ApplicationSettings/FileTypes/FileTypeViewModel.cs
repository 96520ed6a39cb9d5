/*
 * Wraps one file extension for the file type settings list. It exposes the extension text, an
 * enabled flag that raises change notifications only when the value differs, and a remove command.
 * Removal is handed back to the owning ItemTypeViewModel, which takes the item out of its
 * collections and disposes it.
 */
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using Connecter.IO;

namespace Connecter.ViewModels.ApplicationSettings.FileTypes
{
    internal class FileTypeViewModel : BaseViewModel
    {
        #region Fields

        protected ItemTypeViewModel mContainingVM;
        protected readonly string mExtension;

        // backing fields for properties
        protected bool mIsEnabled;

        // commands
        private DelegateCommand mRemoveCommand;

        #endregion

        #region Properties

        internal FileExtension FileExtension { get; private set; }

        public string Extension { get { return mExtension; } }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                if (mIsEnabled == value) return;

                mIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool CanBeRemoved { get; protected set; }

        public ICommand RemoveCommand { get { return mRemoveCommand; } }

        #endregion

        #region Methods

        /// <summary>
        /// Runs from RemoveCommand, which is built without a can-execute check. For default
        /// extensions (CanBeRemoved false) the command can still be invoked, but it does nothing
        /// here.
        /// </summary>
        protected virtual void RemoveExtension()
        {
            if (CanBeRemoved)
                mContainingVM.RemoveCustomFiletype(this);
        }

        #endregion

        #region ctor

        public FileTypeViewModel(FileExtension ext, ItemTypeViewModel containingVM, bool canBeRemoved)
        {
            mExtension = ext.Value;
            FileExtension = ext;
            mContainingVM = containingVM;
            CanBeRemoved = canBeRemoved;

            // commands
            mRemoveCommand = new DelegateCommand(RemoveExtension);
        }

        #endregion
    }
}
