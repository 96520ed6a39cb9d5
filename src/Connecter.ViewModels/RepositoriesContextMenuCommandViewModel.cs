/*
 * Wraps one repositories context-menu command for binding. Title comes from the wrapped command,
 * and Command runs it against the menu's current context. RefreshProperties recalculates IsEnabled
 * from the availability the command reports for that context. Execution is skipped while the item
 * is disabled or no context is set, and exceptions from the command are logged instead of being
 * propagated.
 */
using System;
using System.Windows.Input;

using Connecter.Model.Repositories;

using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    internal class RepositoriesContextMenuCommandViewModel : RepositoriesContextMenuCommandViewModelBase, IViewModelCommand, IRefreshableViewModel
    {
        private readonly RepositoriesContextMenuViewModel mContextMenuViewModel;
        private readonly IRepositoriesContextMenuCommand mContextMenuCommand;
        private bool mIsEnabled;

        public string Title
        {
            get
            {
                return mContextMenuCommand.Title;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                // The equality check prevents a PropertyChanged notification when the value has
                // not changed.
                if (mIsEnabled == value)
                    return;

                mIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public ICommand Command { get; private set; }

        public RepositoriesContextMenuCommandViewModel(RepositoriesContextMenuViewModel contextMenu, IRepositoriesContextMenuCommand cmd)
        {
            mContextMenuViewModel = contextMenu;
            mContextMenuCommand = cmd;
            // The DelegateCommand is created with only an execute delegate, so the guard in
            // ExecuteCommand is what stops a disabled item from running.
            Command = new DelegateCommand(ExecuteCommand);
        }

        private void ExecuteCommand()
        {
            if (IsEnabled == false || mContextMenuViewModel.CurrentContext == null)
                return;

            try
            {
                mContextMenuCommand.Execute(mContextMenuViewModel.CurrentContext);
            }
            catch (Exception err)
            {
                Log.Error(err, "Error while executing repositories context menu command {0}", Title);
            }
        }

        public void RefreshProperties()
        {
            // With no context, IsEnabled keeps its last value.
            if (mContextMenuViewModel.CurrentContext == null)
                return;

            RepositoriesContextMenuCommandAvailability availability = mContextMenuCommand.GetStatus(mContextMenuViewModel.CurrentContext);
            // Only Available enables the item; any other availability value disables it.
            IsEnabled = (availability == RepositoriesContextMenuCommandAvailability.Available);
        }
    }
}
