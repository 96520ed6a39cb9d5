using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The gallery's menu where no tile is: the exported items view commands (open the folder in
    /// Explorer, copy its path, paste files), one command group per Group in its ordering, each
    /// group's commands by their OrderingPriority. A new instance per opening of the menu.
    /// </summary>
    [ExportViewModel("ItemsViewContextMenuViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemsViewContextMenuViewModel : BaseViewModel, IContextMenuViewModel<IGalleryViewModel>
    {
        private readonly ViewModelRequest mCloseRequest;

        [ImportingConstructor]
        public ItemsViewContextMenuViewModel([ImportMany] IEnumerable<IItemsViewContextMenuCommand> commands)
        {
            mCloseRequest = new ViewModelRequest(this);
            ContextMenuCommands = commands.GroupBy(c => c.Group)
                                          .OrderBy(g => g.Key.OrderingPriority)
                                          .Select(g => new ViewModelCommandGroup(g.Key.OrderingPriority, g.OrderBy(c => c.OrderingPriority).Select(CreateCommandViewModel).ToArray()))
                                          .ToArray();
        }

        public IReadOnlyList<ViewModelCommandGroup> ContextMenuCommands { get; private set; }

        public IViewModelRequest CloseRequest => mCloseRequest;

        /// <summary>
        /// Each opening shows the commands as their GetStatus gives them now.
        /// </summary>
        public void ContextMenuOpened(IGalleryViewModel target)
        {
            foreach (var group in ContextMenuCommands)
                group.RefreshProperties();
        }

        public void ContextMenuClosed(IGalleryViewModel target)
        {
        }

        /// <summary>
        /// A command that has run closes the menu.
        /// </summary>
        private IViewModelCommand CreateCommandViewModel(IItemsViewContextMenuCommand command)
        {
            var commandViewModel = new ItemsViewContextMenuCommandViewModel(command);
            commandViewModel.CommandExecuted += (s, e) => mCloseRequest.Raise();
            return commandViewModel;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            foreach (var group in ContextMenuCommands)
                group.Dispose();
        }

        /// <summary>
        /// Title and availability from the command's status: a disabled command is shown greyed, a
        /// command that is not available is hidden.
        /// </summary>
        private class ItemsViewContextMenuCommandViewModel : ViewModelCommand
        {
            private readonly IItemsViewContextMenuCommand mCommand;

            public ItemsViewContextMenuCommandViewModel(IItemsViewContextMenuCommand command)
                : base(null, command.Execute, command.OrderingPriority)
            {
                mCommand = command;
            }

            protected override void OnRefreshProperties()
            {
                var status = mCommand.GetStatus();
                Title = status.Title;
                IsEnabled = status.Availability == CommandAvailability.Enabled;
                IsVisible = status.Availability != CommandAvailability.NotAvailable;
            }
        }
    }
}
