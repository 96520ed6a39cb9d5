using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    ///<summary>
    ///Provides a VM for a control that shows a common context menu
    ///</summary>
    public class CommonContextMenuViewModel : BaseViewModel, ICommonContextMenuViewModel
    {
        ///<summary>
        ///The context menu items.
        ///</summary>
        protected readonly ObservableCollectionEx<object> mContextMenuCommands;
        ///<summary>
        ///The sorted view of the context menu items.
        ///</summary>
        protected readonly ListCollectionView mContextMenuCommandsCollectionView;
        private bool mIsContextMenuOpened;
        private bool mCanShowContextMenu;

        ///<summary>
        ///Returns the available commands.
        ///</summary>
        public ICollectionView ContextMenuCommands
        {
            get { return mContextMenuCommandsCollectionView; }
        }

        /// <summary>
        /// The explicit implementation exposes the same sorted view as the public property.
        /// </summary>
        IEnumerable ICommonContextMenuViewModel.ContextMenuCommands
        {
            get { return ContextMenuCommands; }
        }

        ///<summary>
        ///Indicates whether the context menu is shown or not.
        ///</summary>
        public bool IsContextMenuOpened
        {
            get { return mIsContextMenuOpened; }
            set
            {
                // Setting the same value raises nothing and does not rerun open or close handling.
                if (mIsContextMenuOpened == value) return;
                OnPropertyChanging("IsContextMenuOpened");
                mIsContextMenuOpened = value;
                OnPropertyChanged("IsContextMenuOpened");
                // Handlers run after the change notification, so they see the new state.
                OnIsContextMenuOpenedChanged();
            }
        }

        private void OnIsContextMenuOpenedChanged()
        {
            if (mIsContextMenuOpened)
            {
                OnContextMenuOpened();
            }
            else
            {
                OnContextMenuClosed();
            }

        }

        ///<summary>
        ///Indicates whether the context menu can be shown.
        ///</summary>
        public bool CanShowContextMenu
        {
            get { return mCanShowContextMenu; }
            set
            {
                if (mCanShowContextMenu == value) return;
                OnPropertyChanging("CanShowContextMenu");
                mCanShowContextMenu = value;
                OnPropertyChanged("CanShowContextMenu");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonContextMenuViewModel"/> class.
        /// </summary>
        public CommonContextMenuViewModel()
        {
            mCanShowContextMenu = true;
            mContextMenuCommands = new ObservableCollectionEx<object>();
            // Every item added must implement IOrderable for this sort to work, including
            // separators or other plain objects.
            mContextMenuCommandsCollectionView = new ListCollectionView(mContextMenuCommands) { CustomSort = OrderableComparer.Instance };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonContextMenuViewModel"/> class.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public CommonContextMenuViewModel(params object[] commands)
        {
            mCanShowContextMenu = true;
            mContextMenuCommands = new ObservableCollectionEx<object>(commands);
            mContextMenuCommandsCollectionView = new ListCollectionView(mContextMenuCommands) { CustomSort = OrderableComparer.Instance };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonContextMenuViewModel"/> class.
        /// </summary>
        /// <param name="canShowContextMenu">if set to <c>true</c> [can show context menu].</param>
        /// <param name="commands">The commands.</param>
        public CommonContextMenuViewModel(bool canShowContextMenu, params object[] commands)
        {
            mCanShowContextMenu = canShowContextMenu;
            mContextMenuCommands = new ObservableCollectionEx<object>(commands);
            mContextMenuCommandsCollectionView = new ListCollectionView(mContextMenuCommands) { CustomSort = OrderableComparer.Instance };
        }

        /// <summary>
        /// Adds a context menu item.
        /// </summary>
        /// <param name="command">The command.</param>
        public void AddCommand(object command)
        {
            // Duplicates are not checked; the same object can be added more than once.
            mContextMenuCommands.Add(command);
        }

        /// <summary>
        /// Adds the commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public void AddCommands(params object[] commands)
        {
            foreach (object c in commands)
                AddCommand(c);
        }

        /// <summary>
        /// Removes the context menu item.
        /// </summary>
        /// <param name="command">The command.</param>
        public void Removecommand(object command)
        {
            mContextMenuCommands.Remove(command);
        }

        ///<summary>
        ///</summary>
        protected virtual void OnContextMenuOpened()
        {
            // Only refreshable items are updated on open, so their title, enabled and visible
            // state reflect the moment the menu appears.
            foreach (var refreshable in mContextMenuCommands.OfType<IRefreshableViewModel>())
            {
                refreshable.RefreshProperties();
            }
        }
        ///<summary>
        ///</summary>
        protected virtual void OnContextMenuClosed()
        {
        }

        ///<summary>
        ///</summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            foreach (var context in mContextMenuCommands)
            {
                // BaseViewModel is tested first so its own Dispose is used; other IDisposable
                // items are disposed too. The list itself is not cleared.
                if (context is BaseViewModel)
                {
                    ((BaseViewModel)context).Dispose();
                }
                else if (context is IDisposable)
                {
                    ((IDisposable)context).Dispose();
                }
            }
        }
    }
}
