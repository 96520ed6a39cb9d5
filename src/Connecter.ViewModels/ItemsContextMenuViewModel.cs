/*
 * Builds the view-model tree for an items context menu: a list of sections, each holding command
 * and command-group view models, plus a flat row of visual commands shown above them. Initialize
 * fills both collections from the commands manager and then merges in the optional
 * context-specific commands. It only adds and never clears, so it is meant to run once per
 * instance. Every element view model is created with this instance as its container.
 * CloseContextMenu and GroupCommandsMenuOpened are the internal entry points for closing the menu
 * and keeping a single submenu open. Closing the menu, or disposing it without closing, tells
 * every section's elements that the menu has gone.
 */
using Connecter.Composition;
using Connecter.Model.Items;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
	/// <summary>
	/// NonShared, so each menu gets its own instance and its own collections.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("ItemsContextMenuViewModel")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "View model and thus unavoidable")]
	class ItemsContextMenuViewModel : BaseViewModel, IItemsContextMenuViewModel
	{
		#region Fields

		readonly IItemsContextMenuCommandsManager mCommandsManager;
		readonly ViewModelRequest mCloseRequest;

		/// <summary>
		/// Set by CloseContextMenu so that OnDispose does not notify the sections a second time.
		/// </summary>
		bool mHasNotifiedForClosingMenu;

		/// <summary>
		/// Each collection gets one ListCollectionView in the constructor, and only those views are
		/// exposed to bindings.
		/// </summary>
		protected readonly ObservableCollectionEx<ItemsContextMenuCommandsSectionViewModel> mCommandSections;
		private readonly ListCollectionView mCommandSectionsCollectionView;

		protected readonly ObservableCollectionEx<IItemsContextMenuElementViewModel> mVisualCommands;
		private readonly ListCollectionView mVisualCommandsCollectionView;

		#endregion

		#region Properties

		/// <summary>
		/// Set by Initialize; null until then.
		/// </summary>
		internal ItemsContextMenuCommandContext CommandContext { get; private set; }

		#region IItemsContextMenuViewModel

		public IViewModelRequest CloseRequest { get { return mCloseRequest; } }

		#endregion

		#region Properties (public)

		public ICollectionView CommandSections { get { return mCommandSectionsCollectionView; } }

		public ICollectionView VisualCommands { get { return mVisualCommandsCollectionView; } }

		#endregion

		#endregion

		#region Constructors

		[ImportingConstructor]
		public ItemsContextMenuViewModel(IItemsContextMenuCommandsManager commandsManager)
		{
			mCloseRequest = new ViewModelRequest(this);

			mCommandsManager = commandsManager;

			//create the empty collections
			mCommandSections = new ObservableCollectionEx<ItemsContextMenuCommandsSectionViewModel>();
			mCommandSectionsCollectionView = new ListCollectionView(mCommandSections);

			mVisualCommands = new ObservableCollectionEx<IItemsContextMenuElementViewModel>();
			mVisualCommandsCollectionView = new ListCollectionView(mVisualCommands);
		}

		#endregion

		#region Methods (IItemsContextMenuViewModel)

		/// <summary>
		/// Sections keep the manager's order. Context-specific commands either join an existing
		/// ContextSpecific section or become a new last section. Separators are adjusted only after
		/// that, so the added section is taken into account.
		/// </summary>
		public void Initialize(ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands)
		{
			CommandContext = ctx;

			//generate command sections first
			{
				foreach (var section in mCommandsManager.Sections)
				{
					mCommandSections.Add(new ItemsContextMenuCommandsSectionViewModel(this, section));
				}

				if (contextSpecificCommands != null)
				{
					AddContextSpecificCommands(contextSpecificCommands);
				}

				// Runs once here; later visibility changes do not recompute separators in this
				// class.
				AdjustSeparatorVisibility();
			}

			//now the same thing for the visual commands (that appear on top of the context menu)
			{
				// The manager's visual commands are sorted ascending by OrderingPriority.
				// Context-specific visual commands are appended after them in their given order.
				foreach (IItemsContextMenuVisualCommand visualCommand in mCommandsManager.VisualCommands.OrderBy(c => c.OrderingPriority))
				{
					var commandVm = new ItemsContextMenuVisualCommandViewModel(this, visualCommand);
					mVisualCommands.Add(commandVm);
				}

				if (contextSpecificCommands != null)
				{
					AddContextSpecificVisualCommands(contextSpecificCommands);
				}

				//adjust visibility of items
				{
					// Marks the first element whatever its visibility. The cast holds because this
					// class fills mVisualCommands only with ItemsContextMenuVisualCommandViewModel
					// instances.
					var firstVisibleVisualCommand = mVisualCommands.FirstOrDefault();
					if (firstVisibleVisualCommand != null)
					{
						((ItemsContextMenuVisualCommandViewModel) firstVisibleVisualCommand).IsFirst = true;
					}
				}
			}
		}

		/// <summary>
		/// Sections are notified first, then the flag is set so OnDispose skips its notification,
		/// and only then is the close request raised.
		/// </summary>
		internal void CloseContextMenu()
		{
			foreach (var section in mCommandSections)
			{
				section.OnContextMenuclosed();
			}

			mHasNotifiedForClosingMenu = true;

			mCloseRequest.Raise();
		}

		#endregion

		#region Eventhandling Methods

		/// <summary>
		/// Looks only at groups sitting directly in a section's Commands and closes each one except
		/// the caller.
		/// </summary>
		internal void GroupCommandsMenuOpened(ItemsContextMenuCommandGroupViewModel callingGroupVM)
		{
			//in case any other group menus are possibly open, close them all
			//from: http://stackoverflow.com/questions/5774631/wpf-multilevel-menu-why-can-i-open-additional-submenus-from-a-previous-submenu

			var groups = mCommandSections.SelectMany(s => s.Commands.OfType<ItemsContextMenuCommandGroupViewModel>());
			foreach (var group in groups.Where(g => g != callingGroupVM))
			{
				group.ForceCloseCommandsMenu();
			}
		}

		#endregion

		#region Non-public Utility Methods

		/// <summary>
		/// Adds any additional visual commands from the context-specific commands that were provided.
		/// </summary>
		void AddContextSpecificVisualCommands(ItemsContextSpecificCommands contextSpecificCommands)
		{
			foreach (IItemsContextMenuVisualCommand command in contextSpecificCommands.VisualCommands)
			{
				mVisualCommands.Add(new ItemsContextMenuVisualCommandViewModel(this, command));
			}
		}

		/// <summary>
		/// Only the first ContextSpecific section is used. Without one, a new section is built from
		/// the whole context-specific set and placed last, after every manager section.
		/// </summary>
		void AddContextSpecificCommands(ItemsContextSpecificCommands contextSpecificCommands)
		{
			//search for a commands section for context-specific commands and add if necessary
			ItemsContextMenuCommandsSectionViewModel contextSpecificCommandsSection =
				mCommandSections.FirstOrDefault(s => s.CommandType == ItemsContextMenuCommandType.ContextSpecific);

			if (contextSpecificCommandsSection == null)
			{
				contextSpecificCommandsSection = new ItemsContextMenuCommandsSectionViewModel(this, contextSpecificCommands);
				mCommandSections.Add(contextSpecificCommandsSection);
			}
			else
			{
				contextSpecificCommandsSection.AddCommands(contextSpecificCommands.Commands);
			}
		}

		/// <summary>
		/// Every section starts with ShowSeparator true, so only the last visible section loses it.
		/// Example: sections A and B are visible and C has no visible command, so B's separator is
		/// hidden and A's stays.
		/// </summary>
		void AdjustSeparatorVisibility()
		{
			//adjust visibility of separators the menu, i.e. display one only if there is an element after it that is visible
			var lastVisibleSection = mCommandSections.LastOrDefault(vm => vm.IsVisible);
			if (lastVisibleSection != null)
			{
				lastVisibleSection.ShowSeparator = false;
			}
		}

		#endregion

		#region Overriden Methods

		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "mCommandsCollectionView",
			Justification = "CollectionViewSources are not disposable")]
		protected override void OnDispose()
		{
			base.OnDispose();

			//force notifying commands that the context menu is closed
			if (!mHasNotifiedForClosingMenu)
			{
				foreach (var section in mCommandSections)
				{
					section.OnContextMenuclosed();
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// One menu section: a command type plus element view models that the factory creates, each
	/// holding the owning context menu view model.
	/// </summary>
	internal class ItemsContextMenuCommandsSectionViewModel : BaseViewModel
	{
		private readonly ItemsContextMenuViewModel mContextMenuViewModel;

		protected readonly ObservableCollectionEx<IItemsContextMenuElementViewModel> mCommands;
		private readonly ListCollectionView mCommandsCollectionView;

		/// <summary>
		/// Starts true; only AdjustSeparatorVisibility clears it.
		/// </summary>
		bool mShowSeparator = true;

		#region Properties

		internal ItemsContextMenuCommandType CommandType { get; private set; }

		/// <summary>
		/// Computed on every read with no change notification; a section with no elements is never
		/// visible.
		/// </summary>
		public bool IsVisible { get { return mCommands.Any(c => c.IsVisible); } }

		public bool ShowSeparator
		{
			get { return mShowSeparator; }

			set
			{
				if (mShowSeparator == value)
				{
					return;
				}

				mShowSeparator = value;
				OnPropertyChanged("ShowSeparator");
			}
		}

		public ICollectionView Commands { get { return mCommandsCollectionView; } }

		#endregion

		public ItemsContextMenuCommandsSectionViewModel(ItemsContextMenuViewModel contextMenuViewModel, IItemsContextMenuCommandSection section)
		{
			mContextMenuViewModel = contextMenuViewModel;

			CommandType = section.CommandType;

			mCommands = new ObservableCollectionEx<IItemsContextMenuElementViewModel>(
				ItemsContextMenuViewModelsFactory.CreateViewModels(contextMenuViewModel, section.Elements));

			mCommandsCollectionView = new ListCollectionView(mCommands);
		}

		public ItemsContextMenuCommandsSectionViewModel(ItemsContextMenuViewModel contextMenuViewModel, ItemsContextSpecificCommands contextSpecificCommands)
		{
			mContextMenuViewModel = contextMenuViewModel;

			CommandType = ItemsContextMenuCommandType.ContextSpecific;

			mCommands = new ObservableCollectionEx<IItemsContextMenuElementViewModel>(
				ItemsContextMenuViewModelsFactory.CreateViewModels(contextMenuViewModel, contextSpecificCommands.Commands));

			mCommandsCollectionView = new ListCollectionView(mCommands);
		}

		/// <summary>
		/// Appends view models for further commands to an existing section;
		/// AddContextSpecificCommands uses this to merge into a ContextSpecific section.
		/// </summary>
		internal void AddCommands(IEnumerable<IItemsContextMenuCommand> commands)
		{
			foreach (IItemsContextMenuCommand command in commands)
			{
				mCommands.Add(ItemsContextMenuViewModelsFactory.CreateViewModel(mContextMenuViewModel, command));
			}
		}

		/// <summary>
		/// Forwards the menu-closed notification to each element view model in the section.
		/// </summary>
		internal void OnContextMenuclosed()
		{
			foreach (IItemsContextMenuElementViewModel elementViewModel in mCommands)
			{
				elementViewModel.OnContextMenuclosed();
			}
		}
	}

	internal static class ItemsContextMenuViewModelsFactory
	{
		/// <summary>
		/// An element implementing IItemsContextMenuCommand becomes a command view model. Anything
		/// else is cast to IItemsContextMenuCommandGroup, which throws InvalidCastException if the
		/// element is neither.
		/// </summary>
		public static IItemsContextMenuElementViewModel CreateViewModel(ItemsContextMenuViewModel containingVM, IItemsContextMenuElement element)
		{
			var command = element as IItemsContextMenuCommand;
			if (command != null)
			{
				return new ItemsContextMenuCommandViewModel(containingVM, command);
			}

			return new ItemsContextMenuCommandGroupViewModel(containingVM, (IItemsContextMenuCommandGroup) element);
		}

		public static IEnumerable<IItemsContextMenuElementViewModel> CreateViewModels(ItemsContextMenuViewModel containingVM, IEnumerable<IItemsContextMenuElement> elements)
		{
			// ToArray creates the view models at once, so later enumerations reuse the same
			// instances.
			return elements.Select(e => CreateViewModel(containingVM, e)).ToArray();
		}
	}
}
