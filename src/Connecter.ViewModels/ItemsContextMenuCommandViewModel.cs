/*
 * Presents one command of the item context menu as a clickable entry. Its title, visibility and
 * enablement come once from the command's status for the containing view model's command context.
 * Clicking closes the containing menu and then executes the command against that same context. The
 * command group view model creates these when its menu first opens.
 */
namespace Connecter.ViewModels
{
    using System.Linq;
    using System.Windows.Input;
    using Connecter.Model;
    using Connecter.Model.Items;
    using sybelio.Presentation.WPF.Commands;

    /// <summary>
    /// A ViewModel representing a simple icon that gets visualized in the item 
    /// selection related tasks pane and executes a command when clicked.
    /// </summary>
    internal class ItemsContextMenuCommandViewModel : BaseViewModel, IItemsContextMenuElementViewModel
    {
        #region Fields
        private readonly IItemsContextMenuCommand mCommand;

        /// <summary>
        /// The view model containing this instance.
        /// </summary>
        private readonly ItemsContextMenuViewModel mContainigVM;
        private string mTitle;
        private bool mIsVisible;
        private bool mIsEnabled;
        /// <summary>
        /// Created once in the constructor and exposed as ExecuteCommand; it runs ExecuteAction.
        /// </summary>
        private DelegateCommand mExecuteCommand;
        #endregion Fields

        #region Constructors

        public ItemsContextMenuCommandViewModel(ItemsContextMenuViewModel containingVM, IItemsContextMenuCommand command)
        {
            this.mCommand = command;
            this.mContainigVM = containingVM;
            this.mExecuteCommand = new DelegateCommand(this.ExecuteAction);

            // Follows the same availability rules as the group: Disabled shows the entry disabled,
            // Enabled shows it enabled, and any other value leaves it hidden and disabled. Without
            // a selection it is shown disabled with an empty title. The property setters are used
            // in the first branch, so change notifications are raised during construction when a
            // flag turns true.
            if (containingVM.CommandContext.SelectedItems.Any())
            {
                var commmandStatus = this.mCommand.GetStatus(containingVM.CommandContext);
                this.mTitle = commmandStatus.Title;
                if (commmandStatus.Availability == CommandAvailability.Disabled)
                {
                    this.IsVisible = true;
                }
                else if (commmandStatus.Availability == CommandAvailability.Enabled)
                {
                    this.IsVisible = true;
                    this.IsEnabled = true;
                }
            }
            else
            {
                this.mTitle = string.Empty;
                this.mIsVisible = true;
                this.mIsEnabled = false;
            }
        }
        #endregion Constructors

        #region Properties

        #region Implementation of IItemsContextMenuElementViewModel

        public ItemsContextMenuElementType ElementType
        {
            get { return ItemsContextMenuElementType.Command; }
        }

        public double OrderingPriority
        {
            get { return this.mCommand.OrderingPriority; }
        }
        #endregion Implementation of IItemsContextMenuElementViewModel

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

        /// <summary>
        /// Gets a command that gets called when the users clicks the icon which this view model represents.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get { return mExecuteCommand; }
        }
        #endregion Properties

        #region Methods

        #region Implementation of IItemsContextMenuElementViewModel

        /// <summary>
        /// The entry keeps no menu state, so closing the menu needs no action.
        /// </summary>
        public void OnContextMenuclosed()
        {
            // nothing to do
        }

        /// <summary>
        /// The menu is closed before the command runs, so it is already closed when the command
        /// acts on the context.
        /// </summary>
        private void ExecuteAction()
        {
            this.mContainigVM.CloseContextMenu();
            this.mCommand.Execute(this.mContainigVM.CommandContext);
        }

        #endregion Implementation of IItemsContextMenuElementViewModel
        #endregion Methods
    }
}
