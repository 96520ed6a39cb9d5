/*
 * Titled drop-down view model whose items sit in an observable collection, shown through a
 * collection view sorted by OrderableComparer. On open it subscribes to the executing and executed
 * events of each command, reaching into command groups for their inner commands and treating
 * command sections as a single source. It then refreshes refreshable items and calls OnMenuOpened;
 * closing unhooks the handlers and calls OnMenuClosed. A command starting to execute calls
 * OnExecutingCommand and, when CloseDropDownWhenCommandIsExecuted is set, closes the drop-down.
 * Subclasses extend behaviour through four virtual hooks.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.ComponentModel;
	using System.Windows.Data;

	using sybelio.Collections;

	public class DropDownWithTitleViewModel : BaseViewModel
	{
		protected string mTitle;
		/// <summary>
		/// Defaults to true, so running a command closes the drop-down unless this is turned off.
		/// </summary>
		protected bool mCloseDropDownWhenCommandIsExecuted = true;
		protected bool mIsVisible;
		protected readonly ObservableCollectionEx<object> mCommands;
		protected readonly ListCollectionView mCommandsCollectionView;
		
		public string Title
		{
			get { return mTitle; }
			set
			{
				if (string.Equals(mTitle, value))
				{
					return;
				}

				mTitle = value;
				OnPropertyChanged("Title");
			}
		}

		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if (mIsVisible == value)
				{
					return;
				}

				mIsVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		public ICollectionView Commands
		{
			get
			{
				return mCommandsCollectionView;
			}
		}

		public bool CloseDropDownWhenCommandIsExecuted
		{
			get { return mCloseDropDownWhenCommandIsExecuted; }
			set
			{
				if (mCloseDropDownWhenCommandIsExecuted == value)
				{
					return;
				}

				mCloseDropDownWhenCommandIsExecuted = value;
				OnPropertyChanged("CloseDropDownWhenCommandIsExecuted");
			}
		}

		bool mIsDropDownOpen;

		public bool IsDropDownOpen
		{
			get
			{
				return mIsDropDownOpen;
			}
			set
			{
				if (mIsDropDownOpen == value)
				{
					return;
				}

				mIsDropDownOpen = value;
				OnPropertyChanged("IsDropDownOpen");

				OnIsDropDownOpenChanged(value);
			}
		}

		/// <summary>
		/// Handlers are attached before OnMenuOpened and removed before OnMenuClosed. Subclass
		/// hooks therefore run with handlers attached on open and already detached on close.
		/// </summary>
		void OnIsDropDownOpenChanged(bool newValue)
		{
			if (newValue)
			{
				HootToEventsAndRefreshCommands();
				OnMenuOpened();
			}
			else
			{
				UnhookFromEvents();
				OnMenuClosed();
			}
		}

		public DropDownWithTitleViewModel(string title, bool isVisible = true)
		{
			mTitle = title;
			mIsVisible = isVisible;
			mCommands = new ObservableCollectionEx<object>();
			mCommandsCollectionView = new ListCollectionView(mCommands);
			mCommandsCollectionView.CustomSort = OrderableComparer.Instance;
		}

		/// <summary>
		/// Delegates to the full constructor with visibility set to true.
		/// </summary>
		public DropDownWithTitleViewModel(string title, params object[] commands)
			: this(title, true, commands)
		{
		}

		public DropDownWithTitleViewModel(string title, bool isVisible, params object[] commands)
		{
			mTitle = title;
			mIsVisible = isVisible;
			mCommands = new ObservableCollectionEx<object>(commands);
			mCommandsCollectionView = new ListCollectionView(mCommands);
			mCommandsCollectionView.CustomSort = OrderableComparer.Instance;
		}

		public void AddCommand(object command)
		{
			mCommands.Add(command);
		}

		public void AddCommands(params object[] commands)
		{
			foreach (var command in commands)
			{
				AddCommand(command);
			}
		}

		public void Removecommand(object command)
		{
			mCommands.Remove(command);
		}

		void UnhookFromEvents()
		{
			// The type checks follow the same order as in HootToEventsAndRefreshCommands, so each
			// handler removed is one that was added.
			foreach (var command in mCommands)
			{
				var compositeCommandViewModel = command as ViewModelCommandGroup;
				if (compositeCommandViewModel != null)
				{
					// For a group, the events of its inner commands are used, not the group's own.
					// Each inner item is cast to ICommandViewModel.
					foreach (ICommandViewModel viewModelCommand in compositeCommandViewModel.Commands)
					{
						viewModelCommand.ExecutingCommand -= OnExecutingCommandEventHandler;
						viewModelCommand.CommandExecuted -= OnCommandExecutedEventHandler;
					}
					continue;
				}

				// Sections are tested before the general ICommandViewModel case, and continue
				// skips that later check, so a section is unsubscribed once.
				var commandSection = command as CommandSectiionViewModel;
				if (commandSection != null)
				{
					commandSection.ExecutingCommand -= OnExecutingCommandEventHandler;
					commandSection.CommandExecuted -= OnCommandExecutedEventHandler;
					continue;
				}

				var commandViewModel = command as ICommandViewModel;
				if (commandViewModel != null)
				{
					commandViewModel.ExecutingCommand -= OnExecutingCommandEventHandler;
					commandViewModel.CommandExecuted -= OnCommandExecutedEventHandler;
				}
			}
		}

		void HootToEventsAndRefreshCommands()
		{
			foreach (var command in mCommands)
			{
				var compositeCommandViewModel = command as ViewModelCommandGroup;
				if (compositeCommandViewModel != null)
				{
					// Each inner command of a group gets both handlers, so executing any of them
					// reaches this drop-down.
					foreach (ICommandViewModel viewModelCommand in compositeCommandViewModel.Commands)
					{
						viewModelCommand.ExecutingCommand += OnExecutingCommandEventHandler;
						viewModelCommand.CommandExecuted += OnCommandExecutedEventHandler;	
					}
				}
				else
				{
					var commandSection = command as CommandSectiionViewModel;
					if (commandSection != null)
					{
						commandSection.ExecutingCommand += OnExecutingCommandEventHandler;
						commandSection.CommandExecuted += OnCommandExecutedEventHandler;
					}
					else
					{
						var commandViewModel = command as ICommandViewModel;
						if (commandViewModel != null)
						{
							commandViewModel.ExecutingCommand += OnExecutingCommandEventHandler;
							commandViewModel.CommandExecuted += OnCommandExecutedEventHandler;
						}	
					}	
				}
				

				// The refresh runs for every refreshable item, whichever subscription branch
				// applied.
				var refreshableViewModel = command as IRefreshableViewModel;
				if (refreshableViewModel != null)
				{
					refreshableViewModel.RefreshProperties();
				}
			}
		}

		protected virtual void OnMenuOpened()
		{
		}

		protected virtual void OnMenuClosed()
		{
		}

		protected virtual void OnExecutingCommand()
		{
		}

		protected virtual void OnCommandExecuted()
		{
		}

		/// <summary>
		/// OnExecutingCommand runs before the drop-down closes, so it is called while
		/// IsDropDownOpen is still true. Closing here then unhooks the handlers and calls
		/// OnMenuClosed.
		/// </summary>
		void OnExecutingCommandEventHandler(object sender, EventArgs e)
		{
			OnExecutingCommand();

			if (CloseDropDownWhenCommandIsExecuted)
			{
				IsDropDownOpen = false;
			}
		}

		/// <summary>
		/// Executed events never close the drop-down; they only forward to OnCommandExecuted.
		/// </summary>
		void OnCommandExecutedEventHandler(object sender, EventArgs e)
		{
			OnCommandExecuted();
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// BaseViewModel items are disposed through their own Dispose; any other IDisposable
			// item is disposed directly.
			foreach (var command in mCommands)
			{
				var baseViewModel = command as BaseViewModel;
				if (baseViewModel != null)
				{
					baseViewModel.Dispose();
				}
				else
				{
					var disposable = command as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}

				var commandViewmodel = command as ICommandViewModel;
				if (commandViewmodel != null)
				{
					commandViewmodel.ExecutingCommand -= OnExecutingCommandEventHandler;
				}
			}
		}
	}
}
