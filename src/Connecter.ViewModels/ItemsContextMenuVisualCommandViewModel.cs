/*
 * Presents one visual command as an icon in the selection tasks pane. Its icon, tooltip,
 * visibility and active flag are taken once at construction. The icon is looked up by resource
 * name in the application resources. The other state comes from the command's status for the
 * containing view model's command context. Clicking closes the containing menu and then executes
 * the command with that context.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Connecter.Model;
    using Connecter.Model.Items;
    using sybelio.Presentation.WPF.Commands;

    /// <summary>
    /// A ViewModel representing a simple icon that gets visualized in the item selection related tasks pane and 
    /// executes a command when clicked.
    /// </summary>
    internal class ItemsContextMenuVisualCommandViewModel : BaseViewModel, IItemsContextMenuElementViewModel
    {
        #region Fields
        private readonly IItemsContextMenuVisualCommand mCommand;

        /// <summary>
        /// The view model containing this instance.
        /// </summary>
        private readonly ItemsContextMenuViewModel mContainigVM;
        private bool mIsVisible;
        private bool mIsActive;
        /// <summary>
        /// Not assigned in this class, so it starts false.
        /// </summary>
        private bool mIsFirst;
        private string mTooltip;
        /// <summary>
        /// Null when the named resource is not found or is not a Geometry.
        /// </summary>
        private Geometry mIconGeometry;
        private DelegateCommand mExecuteCommand;
        #endregion Fields

        #region Constructors

        public ItemsContextMenuVisualCommandViewModel(ItemsContextMenuViewModel containingVM, IItemsContextMenuVisualCommand command)
        {
            this.mContainigVM = containingVM;
            this.mCommand = command;
            this.mExecuteCommand = new DelegateCommand(this.ExecuteAction);

            // TryFindResource yields null for a missing resource, and the cast yields null for any
            // other type. A bad icon name therefore leaves the icon null instead of throwing.
            this.mIconGeometry = Application.Current.TryFindResource(this.mCommand.IconResourceName) as Geometry;

            // Active shows the icon as active, Inactive shows it inactive, and any other value
            // leaves it hidden. The tooltip is taken from the status in every case. Without a
            // selection the icon is hidden and no tooltip is set.
            if (this.mContainigVM.CommandContext.SelectedItems.Any())
            {
                var commandStatus = this.mCommand.GetStatus(this.mContainigVM.CommandContext);
                if (commandStatus.Availability == ItemsContextMenuVisualCommandAvailability.Active)
                {
                    this.mIsVisible = true;
                    this.mIsActive = true;
                }
                else if (commandStatus.Availability == ItemsContextMenuVisualCommandAvailability.Inactive)
                {
                    this.mIsVisible = true;
                    this.mIsActive = false;
                }

                // Assigned through the property, so a non-null tooltip raises a change
                // notification during construction.
                this.Tooltip = commandStatus.Tooltip;
            }
            else
            {
                this.mIsVisible = false;
            }
        }
        #endregion Constructors

        #region Properties

        #region Implementation of IItemsContextMenuElementViewModel

        public ItemsContextMenuElementType ElementType
        {
            get { return ItemsContextMenuElementType.VisualCommand; }
        }

        public double OrderingPriority
        {
            get { return this.mCommand.OrderingPriority; }
        }
        #endregion Implementation of IItemsContextMenuElementViewModel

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
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return mIsActive;
            }
            set
            {
                if (this.mIsActive == value)
                {
                    return;
                }

                this.mIsActive = value;
                this.OnPropertyChanged("IsActive");
            }
        }

        public bool IsFirst
        {
            get
            {
                return mIsFirst;
            }
            set
            {
                if (this.mIsFirst == value)
                {
                    return;
                }

                this.mIsFirst = value;
                this.OnPropertyChanged("IsFirst");
            }
        }

        public string Tooltip
        {
            get
            {
                return mTooltip;
            }
            set
            {
                if (string.Equals(this.mTooltip, value))
                {
                    return;
                }

                this.mTooltip = value;
                this.OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// Gets a <see cref="Geometry" /> representing icon that gets visualized in the item selection related 
        /// tasks pane.
        /// </summary>
        public Geometry IconGeometry
        {
            get { return mIconGeometry; }
            private set
            {
                if (object.Equals(this.mIconGeometry, value))
                {
                    return;
                }

                this.mIconGeometry = value;
                this.OnPropertyChanged("IconGeometry");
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
        /// No menu state is held here, so closing the menu needs no action.
        /// </summary>
        public void OnContextMenuclosed()
        {
            // nothing to do
        }

        #endregion Implementation of IItemsContextMenuElementViewModel

        /// <summary>
        /// The containing menu is closed before execution, in the same order as in the plain
        /// command view model.
        /// </summary>
        private void ExecuteAction()
        {
            this.mContainigVM.CloseContextMenu();

            this.mCommand.Execute(this.mContainigVM.CommandContext);
        }
        #endregion Methods
    }
}
