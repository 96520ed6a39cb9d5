/*
 * Builds and maintains the tag tree's context menu: fixed tag commands, a separator and two
 * check-box toggles, with externally supplied commands inserted just before the separator. One
 * shared composition part is exported both as the menu's view model and as
 * ITagsContextMenuService, so commands registered through the service show up in this same menu.
 * ContextMenuOpened gives each command view model a context built from the clicked node or the
 * current selection, and ContextMenuClosed clears those contexts. ContextMenuItems is immutable,
 * so registration changes replace the array and raise a property change for bindings.
 */
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Tags;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.ViewModels
{
    [ExportViewModel("TagTreeNodeContextMenuViewModel")]
    [Export(typeof(ITagsContextMenuService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TagTreeNodeContextMenuViewModel : BaseViewModel, ITagTreeNodeContextMenuViewModel, ITagsContextMenuService
    {
		/// <summary>
		/// Used only by the async register and unregister methods to hand the change to the
		/// dispatcher service.
		/// </summary>
		private readonly IDispatcherService mDispatcherService;

        /// <summary>
        /// Anchor for AddCommand, so it must stay in ContextMenuItems: if it were missing, IndexOf
        /// would give -1 and Insert would throw.
        /// </summary>
        private SeparatorViewModel mSeparatorViewModel;
        /// <summary>
        /// The node whose menu is open; ContextMenuClosed compares against it to tell which menu is
        /// closing.
        /// </summary>
        private ITagTreeNodeView mTarget;

        public ImmutableArray<object> ContextMenuItems { get; private set; }

        [ImportingConstructor]
        public TagTreeNodeContextMenuViewModel(

            ITagsManager tagsManager,
            IMessageDialog messageDialog,
            Messaging.IMessageMediator messageMediator,
            IDispatcherService dispatcherService,
            IPopupNotificationsQueue popupNotificationsQueue,
            [ImportMany] IEnumerable<ITagsContextMenuCommand> externalContextMenuCommands)
        {
			mDispatcherService = dispatcherService;

            mSeparatorViewModel = new SeparatorViewModel(() => true);
            mSeparatorViewModel.IsVisible = true;

            ContextMenuItems = ImmutableArray.Create<object>(
                        new CommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.RenameTagTagsContextMenuCommand()),
                        new CommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.DeleteSelectedTagsContextMenuCommand()),
                        new CommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.ChangeColorTagsContextMenuCommand(tagsManager, messageDialog, messageMediator)),
                        new CommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.ChangeIconTagsContextMenuCommand(tagsManager, messageDialog, messageMediator)),
                        new CommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.CreateNewSubtagTagsContextMenuCommand()),
                        mSeparatorViewModel,
                        new CommonCommandCheckBoxViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.ToggleShowFilesInSubtagsContextMenuCommand(tagsManager, popupNotificationsQueue)),
                        new CommonCommandCheckBoxViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>(new ViewModels.Tags.ToggleShowFilesInSubtagsApplyOnChildrenCommand(tagsManager, popupNotificationsQueue)));

            // Imported commands are inserted in enumeration order without a property change, since
            // nothing can be bound to the instance while it is still being constructed.
            foreach (ITagsContextMenuCommand command in externalContextMenuCommands)
            {
                AddCommand(command);
            }
        }

		void ITagsContextMenuService.RegisterCommand(ITagsContextMenuCommand command)
		{
			// Duplicates are matched by reference among external command view models only, so the
			// same instance registered twice is added once, while two distinct equal instances are
			// both added.
			bool commandAlreadyRegistered = ContextMenuItems.OfType<CommonCommandViewModel<TagsContextMenuCommandContext>>().Any(vm => object.ReferenceEquals(vm.Command, command));
			if (commandAlreadyRegistered == false)
			{
				AddCommand(command);
				// The array was replaced rather than changed in place, so bindings see the new
				// item only after this notification.
				OnPropertyChanged(nameof(ContextMenuItems));
			}
		}

		void ITagsContextMenuService.UnregisterCommand(ITagsContextMenuCommand command)
		{
			// Only external command view models are searched, so built-in items cannot be removed
			// this way; an unknown command is ignored without a notification.
			CommonCommandViewModel<TagsContextMenuCommandContext> foundCommand = ContextMenuItems.OfType<CommonCommandViewModel<TagsContextMenuCommandContext>>().FirstOrDefault(vm => object.ReferenceEquals(vm.Command, command));
			if (foundCommand != null) 
			{
				ContextMenuItems = ContextMenuItems.Remove(foundCommand);
				OnPropertyChanged(nameof(ContextMenuItems));
			}
		}

		Task ITagsContextMenuService.RegisterCommandAsync(ITagsContextMenuCommand command)
		{
			// Callers on other threads go through the dispatcher service instead of changing
			// ContextMenuItems themselves.
			return mDispatcherService.SendWorkAsync(() => { ((ITagsContextMenuService)this).RegisterCommand(command); });
		}

		Task ITagsContextMenuService.UnregisterCommandAsync(ITagsContextMenuCommand command)
		{
			return mDispatcherService.SendWorkAsync(() => { ((ITagsContextMenuService)this).UnregisterCommand(command); });
		}

		public void ContextMenuOpened(ITagTreeNodeView target)
        {
            mTarget = target;

            // If the clicked node is part of the selection the menu acts on the whole selection,
            // otherwise on that node alone. Example: with A and B selected, opening on B targets A
            // and B, while opening on C targets only C.
            IEnumerable<ITagTreeNodeView> tagViews = 
                target.TreeView.SelectedTags.Contains(target) ? target.TreeView.SelectedTags : new ITagTreeNodeView[] { target };

            var tagViewsCtx = new ViewModels.Tags.TagsViewContextMenuCommandContext(tagViews);
            // External commands get the tags themselves, copied into an array, rather than the
            // tree views.
            var catalogCtx = new TagsContextMenuCommandContext(tagViews.Select(v => v.Tag).ToArray());

            // Each item gets the context matching its generic type; the separator matches neither
            // and gets none.
            foreach (object obj in ContextMenuItems)
            {
                if (obj is ICommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>)
                {
                    var cmdVM = (ICommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>)obj;
                    cmdVM.SetContext(tagViewsCtx);
                    continue;
                }
                else if(obj is ICommonCommandViewModel<TagsContextMenuCommandContext>)
                {
                    var cmdVM = (ICommonCommandViewModel<TagsContextMenuCommandContext>)obj;
                    cmdVM.SetContext(catalogCtx);
                    continue;
                }
            }
        }

        public void ContextMenuClosed(ITagTreeNodeView target)
        {
            // Only the close of the menu last opened clears the contexts; a close reported for
            // another node leaves them in place.
            if (object.ReferenceEquals(mTarget, target))
            {
                mTarget = null;

                foreach (ICommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext> cmdVM in ContextMenuItems.OfType<ICommonCommandViewModel<ViewModels.Tags.TagsViewContextMenuCommandContext>>())
                {
                    cmdVM.SetContext(null);
                }

                foreach (ICommonCommandViewModel<TagsContextMenuCommandContext> cmdVM in ContextMenuItems.OfType<ICommonCommandViewModel<TagsContextMenuCommandContext>>())
                {
                    cmdVM.SetContext(null);
                }
            }
        }

        private void AddCommand(ITagsContextMenuCommand command)
        {
            // Example: with the separator at index 5, a first command goes to 5 and pushes the
            // separator to 6, so a second goes to 6, keeping registration order.
            int separatorVMIndex = ContextMenuItems.IndexOf(mSeparatorViewModel);

            ContextMenuItems = ContextMenuItems.Insert(separatorVMIndex, new CommonCommandViewModel<TagsContextMenuCommandContext>(command));
        }
    }
}
