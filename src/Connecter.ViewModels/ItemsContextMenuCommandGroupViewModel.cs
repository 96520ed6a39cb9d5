/*
 * Presents one command group as a button in the selection tasks pane, whose menu of commands opens
 * on hover or through a command. Title, visibility and enablement are set once at construction
 * from the group's status for the containing view model's command context. Hover changes on the
 * button or on the menu schedule a delayed check on one cancellable timer, and the check opens the
 * menu if either is still hovered. A newer schedule, an explicit open or a forced close cancels
 * the pending check. Opening the menu builds the command view models once and reports the group to
 * the containing view model.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using Connecter.Model;
    using Connecter.Model.Items;
    using sybelio.Collections;
    using sybelio.Presentation.WPF.Commands;

    /// <summary>
    /// A ViewModel representing a command group that gets visualized as a icon with a context menu in the item 
    /// selection related tasks pane.
    /// </summary>
    internal class ItemsContextMenuCommandGroupViewModel : BaseViewModel, IItemsContextMenuElementViewModel
    {
        #region Fields
        /// <summary>
        /// Opening waits 0.2 s after the pointer enters the button. Closing is re-checked 0.7 s
        /// after the pointer leaves the button or the menu, which leaves time to move from one to
        /// the other.
        /// </summary>
        private static readonly TimeSpan GroupMenuOpenDelay = TimeSpan.FromSeconds(0.2);
        private static readonly TimeSpan GroupMenuCloseDelay = TimeSpan.FromSeconds(0.7);

        private readonly IItemsContextMenuCommandGroup mCommandGroup;

        /// <summary>
        /// The view model containing this instance.
        /// </summary>
        private readonly ItemsContextMenuViewModel mContainigVM;

        /// <summary>
        /// Set on the first open; command view models are created once and kept for later openings.
        /// </summary>
        private bool mAreViewModelsInitialized = false;

        /// <summary>
        /// Timer of the single pending hover check; null when no check is pending.
        /// </summary>
        private CancellationTokenSource mTokenSource = null;

        private string mTitle;
        private bool mIsVisible;
        private bool mIsEnabled;
        private bool mIsMouseOverButton;
        private bool mIsMouseOverCommandsMenu;
        private bool mIsCommandsMenuOpened;
        private readonly ObservableCollectionEx<ItemsContextMenuCommandViewModel> mCommands;
        private readonly ListCollectionView mCommandsCollectionView;
        #endregion Fields

        #region Constructors
        public ItemsContextMenuCommandGroupViewModel(ItemsContextMenuViewModel containingVM, IItemsContextMenuCommandGroup group)
        {
            this.mCommandGroup = group;
            this.mContainigVM = containingVM;

            // With a selection, Disabled gives a visible but disabled group and Enabled a visible,
            // enabled one; any other availability leaves both flags false. With no selection the
            // group is shown disabled with an empty title.
            if (containingVM.CommandContext.SelectedItems.Any())
            {
                var groupCommandStatus = this.mCommandGroup.GetStatus(containingVM.CommandContext);
                this.mTitle = groupCommandStatus.Title;
                if (groupCommandStatus.Availability == CommandAvailability.Disabled)
                {
                    this.mIsVisible = true;
                }
                else if (groupCommandStatus.Availability == CommandAvailability.Enabled)
                {
                    this.mIsVisible = true;
                    this.mIsEnabled = true;
                }
            }
            else
            {
                this.mTitle = string.Empty;
                this.mIsVisible = true;
                this.mIsEnabled = false;
            }

            this.mCommands = new ObservableCollectionEx<ItemsContextMenuCommandViewModel>();
            // Commands exposes this view over the collection, so command view models added on the
            // first open appear in it.
            this.mCommandsCollectionView = new ListCollectionView(this.mCommands);

            // Opens the menu at once, bypassing the hover delay.
            ShowCommandsMenuCommand = new DelegateCommand(this.ShowCommandsMenu);
        }
        #endregion Constructors

        #region Properties

        #region Implementation of IItemsContextMenuElementViewModel

        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                if (string.Equals(this.mTitle, value))
                {
                    return;
                }

                this.mTitle = value;
                this.OnPropertyChanged("Title");
            }
        }

        public ItemsContextMenuElementType ElementType
        {
            get { return ItemsContextMenuElementType.CommandGroup; }
        }

        public double OrderingPriority
        {
            get { return this.mCommandGroup.OrderingPriority; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return mIsVisible;
            }
            set
            {
                if (this.mIsVisible == value)
                {
                    return;
                }

                this.mIsVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                if (this.mIsEnabled == value)
                {
                    return;
                }

                this.mIsEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }
        #endregion Implementation of IItemsContextMenuElementViewModel

        public bool IsMouseOverButton
        {
            get
            {
                return mIsMouseOverButton;
            }
            set
            {
                if (this.mIsMouseOverButton == value)
                {
                    return;
                }

                this.mIsMouseOverButton = value;
                this.OnPropertyChanged("IsMouseOverButton");
                // Example: entering the button schedules an open check after 0.2 s. Leaving the
                // button schedules a close check after 0.7 s. If the pointer has reached the menu
                // by then, the check finds IsMouseOverCommandsMenu true and keeps the menu open.
                this.RefreshContextMenuVisibilityWithDelay(this.mIsMouseOverButton ? GroupMenuOpenDelay : GroupMenuCloseDelay);
            }
        }

        public bool IsMouseOverCommandsMenu
        {
            get
            {
                return mIsMouseOverCommandsMenu;
            }
            set
            {
                if (this.mIsMouseOverCommandsMenu == value)
                {
                    return;
                }

                this.mIsMouseOverCommandsMenu = value;
                this.OnPropertyChanged("IsMouseOverCommandsMenu");

                // Entering the menu schedules nothing; only leaving it triggers a re-check after
                // the close delay.
                if (!this.mIsMouseOverCommandsMenu)
                {
                    this.RefreshContextMenuVisibilityWithDelay(GroupMenuCloseDelay);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is opened.
        /// </summary>
        public bool IsCommandsMenuOpened
        {
            get
            {
                return mIsCommandsMenuOpened;
            }
            set
            {
                if (this.mIsCommandsMenuOpened == value)
                {
                    return;
                }

                this.mIsCommandsMenuOpened = value;
                this.OnPropertyChanged("IsCommandsMenuOpened");

                // Every open, including reopens, notifies the containing view model. Closing only
                // clears the flag and keeps the built commands.
                if (this.mIsCommandsMenuOpened)
                {
                    if (!this.mAreViewModelsInitialized)
                    {
                        this.mAreViewModelsInitialized = true;
                        // Commands are added in ascending OrderingPriority.
                        foreach (var command in this.mCommandGroup.ContextMenuCommands.OrderBy(c => c.OrderingPriority))
                        {
                            this.mCommands.Add(new ItemsContextMenuCommandViewModel(this.mContainigVM, command));
                        }
                    }

                    this.mContainigVM.GroupCommandsMenuOpened(this);
                }
            }
        }

        public ICollectionView Commands
        {
            get { return mCommandsCollectionView; }
        }

        /// <summary>
        /// Gets a command for showing the group's context menu.
        /// </summary>
        public DelegateCommand ShowCommandsMenuCommand { get; private set; }
        #endregion Properties

        #region Methods

        #region Implementation of IItemsContextMenuElementViewModel

        /// <summary>
        /// Keeps the flag in step when the view closes the menu. A pending hover check is not
        /// cancelled here and can still set the menu open again.
        /// </summary>
        public void OnContextMenuclosed()
        {
            this.IsCommandsMenuOpened = false;
        }

        #endregion Implementation of IItemsContextMenuElementViewModel

        /// <summary>
        /// Unlike OnContextMenuclosed, this also cancels a pending hover check, so an earlier hover
        /// cannot reopen the menu.
        /// </summary>
        internal void ForceCloseCommandsMenu()
        {
            this.CancelDelayedShowCommandsMenuActions();
            this.IsCommandsMenuOpened = false;
        }

        /// <summary>
        /// The pending hover check is cancelled first so that it cannot close the menu opened here.
        /// </summary>
        private void ShowCommandsMenu()
        {
            this.CancelDelayedShowCommandsMenuActions();
            this.IsCommandsMenuOpened = true;
        }

        /// <summary>
        /// Does nothing when no check is pending.
        /// </summary>
        private void CancelDelayedShowCommandsMenuActions()
        {
            if (this.mTokenSource != null)
            {
                this.mTokenSource.Cancel();
                this.mTokenSource.Dispose();
                this.mTokenSource = null;
            }
        }

        /// <summary>
        /// Each call replaces the previous pending check, so only the latest delay decides. When
        /// the delay ends uncancelled, the menu is set open exactly when the button or the menu is
        /// hovered at that moment. The token test drops the callback of a check that was cancelled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unhandled exceptions with void-returning (async) lambdas are just dangerous :-).")]
        private void RefreshContextMenuVisibilityWithDelay(TimeSpan delay)
        {
            this.CancelDelayedShowCommandsMenuActions();

            this.mTokenSource = new CancellationTokenSource();
            CancellationToken token = this.mTokenSource.Token;
            Task.Delay(delay, token).CaptureContext(token).WhenFinishes(() =>
                {
                    if (!token.IsCancellationRequested)
                    {
                        this.IsCommandsMenuOpened = this.IsMouseOverButton || this.IsMouseOverCommandsMenu;
                    }
                });
        }
        #endregion Methods
    }
}
