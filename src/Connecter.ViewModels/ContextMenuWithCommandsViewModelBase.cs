namespace Connecter.ViewModels
{
    using Connecter;
    using Connecter.Messaging;
    using Connecter.Model;
    using Connecter.Services;
    using Connecter.UI;
    using Connecter.ViewModels.Commands;
    using sybelio;
    using sybelio.Diagnostics;
    using sybelio.Threading;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    /// <summary>
    /// Base implementation for a context menu - viewmodels. This contains basic handling for <see cref="CloseRequest"/> when <see cref="ICommand"/>s contained in this are executed
    /// </summary>
    internal abstract class ContextMenuWithCommandsViewModelBase<TViewModel, TCommandContext>:
		BaseViewModel,
                                                                                                ICommandViewModelsParent<TCommandContext>,
                                                                                                IContextMenuViewModel<TViewModel>
        where TViewModel : class
        where TCommandContext : class
    {
        #region Fields

        /// <summary>
        /// The dispatcher service
        /// </summary>
        private readonly IDispatcherService mDispatcherService;

        /// <summary>
        /// The viewmodel that is rendered by this ContextMenu
        /// </summary>
        protected TViewModel mTarget;

        /// <summary>
        /// This is set when the view needs to close the contextmenu that uses this as viewmodel
        /// </summary>
        private readonly ViewModelRequest mCloseRequest;

        /// <summary>
        /// All available <see cref="CommandSectiionViewModel&lt;TCommandContext&gt;"/>
        /// </summary>
        protected readonly sybelio.Collections.ObservableCollectionEx<CommandSectiionViewModel<
                                                                      TCommandContext>>
            mContextMenuItems;

        /// <summary>
        /// A collectionview that can be bound to view and displays sorted collection (including groups)
        /// </summary>
        private readonly System.Windows.Data.ListCollectionView mListCollectionView;

        #endregion

        #region Properties

        /// <summary>
        /// The request for closing the attached view
        /// </summary>
        public IViewModelRequest CloseRequest
        {
            get { return mCloseRequest; }
        }

        public System.ComponentModel.ICollectionView ContextMenuItems
        {
            get { return mListCollectionView; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Sets up the viewmodel without any Commands that can be activated
        /// </summary>
        public ContextMenuWithCommandsViewModelBase(IDispatcherService dispatcherService)
        {
            mDispatcherService = dispatcherService;

			mContextMenuItems = new sybelio.Collections.ObservableCollectionEx<CommandSectiionViewModel<TCommandContext>>();

			mListCollectionView = new System.Windows.Data.ListCollectionView(mContextMenuItems);
			// Sections are shown in the order given by OrderableComparer, whatever order they were
			// added in.
			mListCollectionView.CustomSort = OrderableComparer.Instance;

            mCloseRequest = new ViewModelRequest(this);
        }

        /// <summary>
        /// Sets up the viewmodel using passed <paramref name="contextMenuCommands"/> and <paramref name="checkableContextMenuCommands"/> placing all commands into one <see cref="CommandSectiionViewModel&lt;TCommandContext&gt;"/>
        /// </summary>
        /// <param name="dispatcherService"></param>
        /// <param name="contextMenuCommands"></param>
        /// <param name="checkableContextMenuCommands"></param>
        public ContextMenuWithCommandsViewModelBase(IDispatcherService dispatcherService,
                                                    IEnumerable<ICommand<TCommandContext>> contextMenuCommands,
                                                    IEnumerable<ICheckableCommand<TCommandContext>>
                                                        checkableContextMenuCommands)
        {
            mDispatcherService = dispatcherService;

            // Plain and checkable commands are merged into one sequence, so both kinds can share a
            // section when their CommandType matches.
            var commands = contextMenuCommands
                .Select(c => CommandViewModelFactory.Create(mDispatcherService, c))
                .Cast<ICommonCommandViewModel<TCommandContext>>()
                .Concat(
                    checkableContextMenuCommands.Select(c =>
                                                            CommandViewModelFactory.Create(mDispatcherService, c)));

            // One section per CommandType, taken in ascending OrderingPriority of that type;
            // commands keep their input order inside a section.
            var sectionVMS = commands
                .GroupBy(i => i.CommandType)
                .OrderBy(g => g.Key.OrderingPriority)
                .Select(
                    g =>
                    CommandSectiionViewModel.Create(g.Key,
                                                    g.ToArray()))
                .ToArray();

            // Each section is wired to the handlers here because this constructor builds sections
            // directly instead of going through HookToEvents.
            foreach (var section in sectionVMS)
            {
                section.CommandExecuted += OnCommandExecutedEventHandler;
                section.RequiresRefresh += OnViewModelRequiresRefreshEventHandler;
            }

            mContextMenuItems =
                new sybelio.Collections.ObservableCollectionEx<CommandSectiionViewModel<TCommandContext>>(
                    sectionVMS);

            mListCollectionView = new System.Windows.Data.ListCollectionView(mContextMenuItems);
            mListCollectionView.CustomSort = OrderableComparer.Instance;

            mCloseRequest = new ViewModelRequest(this);

            // Called after the view exists because it enumerates ContextMenuItems; calling it
            // earlier would hit a null view.
            RefreshLastCommandSeparatorVisibility();
        }

        /// <summary>
        /// Sets up the viewmodel by creating <see cref="CommandSectiionViewModel&lt;TCommandContext&gt;"/> for each section
        /// </summary>
        /// <param name="dispatcherService"></param>
        /// <param name="sections"></param>
        public ContextMenuWithCommandsViewModelBase(IDispatcherService dispatcherService,
                                                    IEnumerable<CommandSection<ICommonCommand>> sections)

        {
            mDispatcherService = dispatcherService;

            mContextMenuItems = new sybelio.Collections.ObservableCollectionEx<CommandSectiionViewModel<TCommandContext>>();

            foreach (var section in sections)
            {
                // Each section receives this instance as its parent, which lets
                // GroupCommandsMenuOpened be called back from a group.
                var sectionVm = CommandSectiionViewModel.Create<TCommandContext>(mDispatcherService,
                                                                                 this,
                                                                                 section);
                HookToEvents(sectionVm);
                mContextMenuItems.Add(sectionVm);
            }

            mListCollectionView = new System.Windows.Data.ListCollectionView(mContextMenuItems);
            mListCollectionView.CustomSort = OrderableComparer.Instance;

            mCloseRequest = new ViewModelRequest(this);
            // Run once at construction so the last visible section has no trailing separator even
            // before any context is set.
            RefreshLastCommandSeparatorVisibility();
        }
        #endregion

        #region Methods
                #region CommandViewModelsParent<TCommandContext>

        public void ContextMenuOpened(TViewModel target)
        {
            // The target is stored before the sections are updated so that ContextMenuClosed can
            // tell whether it belongs to this opening.
            mTarget = target;
            TCommandContext ctx = null;
            // A null target gives every section a null context rather than calling CreateContext
            // with null.
            if (target != null)
                ctx = CreateContext(target);

            foreach (var section in mContextMenuItems)
                section.SetContext(ctx);

            // The context may change which sections are visible, so the trailing separator has to
            // be recomputed.
            RefreshLastCommandSeparatorVisibility();
        }

        public void ContextMenuClosed(TViewModel target)
        {
            // this is to prevent multiple context menus opened due to the async opening mechanism
            if (ReferenceEquals(mTarget, target))
            {
                mTarget = null;
                foreach (var section in mContextMenuItems)
                {
                    section.SetContext(null);
                }
            }
        }

        public void GroupCommandsMenuOpened(CommandGroupViewModel<TCommandContext> callingGroupVM)
        {
            // Only one group submenu stays open: every other group in every section is
            // force-closed, while the calling group is left as it is.
            foreach (var g in mContextMenuItems.SelectMany(s => s.Commands.OfType<CommandGroupViewModel<TCommandContext>>
                                                                    ()).Where(g => g != callingGroupVM))
                g.ForceCloseCommandsMenu();
        }
		#endregion
        #region Abstract/Virtuals
        /// <summary>
        /// Creates the context for the passed viewmodel
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        protected abstract TCommandContext CreateContext(TViewModel target);


        /// <summary>
        /// Is called when the visibility of command menudividers is to be checked. This should be there iff there is at least one command that is visible.
        /// </summary>
        protected void RefreshLastCommandSeparatorVisibility()
        {
            // Every section gets a separator, then the last visible one loses it. For example,
            // with sections A, B and C where C is hidden, A and B are visible and B ends without a
            // separator. If nothing is visible, all separators stay on.
            CommandSectiionViewModel lastVisible = null;
            foreach (CommandSectiionViewModel sectionVM in ContextMenuItems)
            {
                sectionVM.ShowSeparator = true;
                if (sectionVM.IsVisible)
                    lastVisible = sectionVM;
            }

            if (lastVisible != null)
                lastVisible.ShowSeparator = false;
        }

        private void HookToEvents(CommandSectiionViewModel<TCommandContext> vm)
        {
            vm.CommandExecuted += OnCommandExecutedEventHandler;
            vm.RequiresRefresh += OnViewModelRequiresRefreshEventHandler;
        }

        private void UnhookFromEvents(CommandSectiionViewModel<TCommandContext> vm)
        {
            vm.CommandExecuted -= OnCommandExecutedEventHandler;
            vm.RequiresRefresh -= OnViewModelRequiresRefreshEventHandler;
        }


        private void OnViewModelRequiresRefreshEventHandler(object sender, EventArgs e)
        {
            // Any single section asking for a refresh refreshes all of them with their current
            // context, since visibility in one can affect the separators of the others.
            foreach (var section in mContextMenuItems)
            {
                section.RefreshWithCurrentContext();
            }
        }


        private void OnCommandExecutedEventHandler(object sender, SingleValueEventArgs<ICommonCommandViewModel> e)
        {
            // A checkable command keeps the menu open so it can be toggled again; any other
            // executed command closes the menu.
            var isChecked = e.Value.CommonCommand is ICheckableCommand;
            if (!isChecked)
                mCloseRequest.Raise();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Handlers are detached before each section is disposed so that a late event cannot
            // reach this disposed instance.
            foreach (var section in mContextMenuItems)
            {
                UnhookFromEvents(section);
                section.Dispose();
            }
            mContextMenuItems.Clear();
        }


		/// <summary>
		/// Closes the contextmenu opened for this
		/// </summary>
		public void CloseContextMenu()
		{
			mCloseRequest.Raise();
		}
		#endregion

		#endregion

	}


	internal abstract class DispatcherObjectViewModelBase<TObj>:
			BaseViewModel
			, IDispatcherObject<TObj>
			where TObj: class, IDispatcherObject
	{
		#region Fields

		protected readonly Services.IDispatcherService mDispatcher;
        #endregion

		#region Constructors
		/// <summary>
        /// Initializes a new instance of the DispatcherObjectViewModelBase class.
        /// </summary>
        /// <param name="dispatcher"></param>
		protected DispatcherObjectViewModelBase(Services.IDispatcherService dispatcher)
		{
			mDispatcher = dispatcher;
		}
		#endregion

		#region Methods

		#region IDispatcherObject

		/// <summary>
		/// Executes an Action operation synchronously on the thread
		/// that the IDispatcher is associated with.  This method will
		/// return immediately if the calling thread is the same thread
		/// that the IDispatcher is associated with.
		/// </summary>
		public void Invoke(Action action)
		{
			mDispatcher.Invoke(action);
		}


		/// <summary>
		/// Posts the specified Action to the Dispatcher queue with the
		/// specified priority.  It may be executed asynchronously
		/// at a later time on the thread that the Dispatcher is
		/// associated with.
		/// </summary>
		public void BeginInvoke(Action action, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal)
		{
			mDispatcher.BeginInvoke(action, priority);
		}

		/// <summary>
		/// Enqueues the given work to this dispatcher from another thread and return immediately
		/// </summary>
		public System.Threading.Tasks.Task SendWorkAsync(Action work, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal)
		{
			return mDispatcher.SendWorkAsync(work, priority);
		}

		/// <summary>
		/// Sends the given work to this dispatcher where the work returns a result
		/// </summary>
		public System.Threading.Tasks.Task<TResult> SendWorkAsync<TResult>(Func<TResult> work, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal)
		{
			return mDispatcher.SendWorkAsync(work, priority);
		}

		/// <summary>
		/// Enqueues the given work to this dispatcher from another thread and return immediately
		/// </summary>
		public System.Threading.Tasks.Task SendWorkAsync(Action<TObj> work, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal)
		{
			// The work receives this instance cast to TObj. If the derived type is not TObj, the
			// cast yields null and the work is given null.
			return mDispatcher.SendWorkAsync(() => work.Invoke(this as TObj), priority);
		}

		/// <summary>
		/// Sends the given work to this dispatcher where the work returns a result
		/// </summary>
		public System.Threading.Tasks.Task<TResult> SendWorkAsync<TResult>(Func<TObj, TResult> work, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal)
		{
			return mDispatcher.SendWorkAsync(() => work.Invoke(this as TObj), priority);
		}

		#endregion IDispatcherObject

		#endregion Methods
	}

	/// <summary>
	/// Viewmodel for a <see cref="FileExtension"/>.
	/// </summary>
	internal class FileExtensionViewModel : BaseViewModel
	{
		#region Fields
		protected readonly string mExtension;
		protected bool mIsEnabled = true;
		protected bool mIsChecked = false;
		#endregion

		#region Properties
		public string Extension
		{
			get { return mExtension; }
		}

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set
			{
				// An unchanged value raises no PropertyChanged.
				if (mIsEnabled == value)
					return;

				mIsEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

		public bool IsChecked
		{
			get { return mIsChecked; }
			set
			{
				if (mIsChecked == value)
					return;

				mIsChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}
		#endregion

		#region Constructors
		public FileExtensionViewModel(IO.FileExtension extension, bool isChecked = false)
		{
			// Only the extension's Value string is kept, not the FileExtension object.
			mExtension = extension.Value;
			mIsChecked = isChecked;
		}
		#endregion
	}
}
