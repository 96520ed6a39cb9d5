/*
 * Context menu for a single material, with four commands bound to the MaterialViewModel's cut,
 * copy, rename and delete actions. They are exposed as a fixed list for the view, and each
 * command's properties are refreshed every time the menu opens.
 */
using System.Collections;
using System.Collections.Immutable;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialContextMenuViewModel : BaseViewModel, ICommonContextMenuViewModel
    {
        private readonly MaterialViewModel mMaterialViewModel;

        private bool mIsContextMenuOpened;
        
        /// <summary>
        /// Fixed at construction in the order Cut, Copy, Rename, Delete. The non-generic interface
        /// property returns this same array.
        /// </summary>
        public ImmutableArray<IRefreshableViewModel> ContextMenuCommands { get; private set; }

        IEnumerable ICommonContextMenuViewModel.ContextMenuCommands => ContextMenuCommands;

        /// <summary>
        /// Raises a change only when the value changes, and opening the menu also refreshes the
        /// commands.
        /// </summary>
        public bool IsContextMenuOpened
        {
            get{ return mIsContextMenuOpened;}
            set
            {
                if (mIsContextMenuOpened == value)
                {
                    return;
                }
                mIsContextMenuOpened = value;
                OnPropertyChanged("IsContextMenuOpened");
                OnIsContextMenuOpenedChanged();
            }
        }

        private void OnIsContextMenuOpenedChanged()
        {
            // Closing the menu does no work.
            if(mIsContextMenuOpened == false)
            {
                return;
            }
            foreach (IRefreshableViewModel cmd in ContextMenuCommands)
            {
                // Commands are refreshed at the moment the menu opens, not when they were built,
                // so their state matches the material at that point.
                cmd.RefreshProperties();
            }
        }
        
        public IViewModelCommand CutCommand { get; private set; }
        
        public IViewModelCommand CopyCommand { get; private set; }
        
        public IViewModelCommand RenameCommand { get; private set; }

        public IViewModelCommand DeleteMaterialCommand { get; private set; }
        
        public MaterialContextMenuViewModel(MaterialViewModel materialViewModel)
        {
            mMaterialViewModel = materialViewModel;
            CutCommand = new ViewModelCommand("Cut", mMaterialViewModel.Cut);
            CopyCommand = new ViewModelCommand("Copy", mMaterialViewModel.Copy);
            RenameCommand = new ViewModelCommand("Rename", mMaterialViewModel.Rename);
            DeleteMaterialCommand = new ViewModelCommand("Delete material", mMaterialViewModel.Delete);
            ContextMenuCommands = ImmutableArray.Create<IRefreshableViewModel>
            (
                CutCommand,
                CopyCommand,
                RenameCommand,
                DeleteMaterialCommand
            );
        }
    }
}
