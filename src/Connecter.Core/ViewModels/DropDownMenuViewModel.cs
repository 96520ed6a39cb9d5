/*
 * View model for a drop-down menu whose items sit in an observable collection. They are shown
 * through a collection view sorted by OrderableComparer. Opening the menu subscribes to
 * ExecutingCommand on each command view model and refreshes refreshable items. When any of those
 * commands starts executing, IsMenuOpened becomes false, and closing unhooks the handlers again.
 * Disposing disposes the items and detaches the handler.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Data;

	using sybelio.Collections;

	public class DropDownMenuViewModel : BaseViewModel
	{
		protected bool mIsVisible;
		protected readonly ObservableCollectionEx<object> mCommands;
		/// <summary>
		/// Its CustomSort is OrderableComparer, which casts each item to IOrderable and orders by
		/// OrderingPriority.
		/// </summary>
		protected readonly ListCollectionView mCommandsCollectionView;
		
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

		bool mIsMenuOpened;

		public bool IsMenuOpened
		{
			get
			{
				return mIsMenuOpened;
			}
			set
			{
				if (mIsMenuOpened == value)
				{
					return;
				}

				mIsMenuOpened = value;
				OnPropertyChanged("IsMenuOpened");

				OnIsMenuOpenedChanged();
			}
		}

		void OnIsMenuOpenedChanged()
		{
			// Handlers are attached on every open and removed on every close, so they stay
			// attached only while the menu is open.
			if (mIsMenuOpened)
			{
				OnMenuOpened();
			}
			else
			{
				OnMenuClosed();
			}
		}

		public DropDownMenuViewModel(bool isVisible = true)
		{
			mIsVisible = isVisible;
			mCommands = new ObservableCollectionEx<object>();
			mCommandsCollectionView = new ListCollectionView(mCommands);
			mCommandsCollectionView.CustomSort = OrderableComparer.Instance;
		}

		public DropDownMenuViewModel(params object[] commands)
			: this(true, commands)
		{
			mCommands = new ObservableCollectionEx<object>(commands);
			mCommandsCollectionView = new ListCollectionView(mCommands);
			mCommandsCollectionView.CustomSort = OrderableComparer.Instance;
			
		}

		public DropDownMenuViewModel(bool isVisible, params object[] commands)
		{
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

		void OnMenuOpened()
		{
			// Refreshing on open lets items such as separators recompute their visibility against
			// the current state.
			foreach (var command in mCommands)
			{
				var commandViewmodel = command as ICommandViewModel;
				if (commandViewmodel != null)
				{
					commandViewmodel.ExecutingCommand += OnExecutingCommandEventHandler;
				}

				var refreshableViewModel = command as IRefreshableViewModel;
				if (refreshableViewModel != null)
				{
					refreshableViewModel.RefreshProperties();
				}
			}
		}

		void OnMenuClosed()
		{
			UnhookFromEvents();
		}

		void UnhookFromEvents()
		{
			foreach (var commandViewModel in mCommands.OfType<ICommandViewModel>())
			{
				commandViewModel.ExecutingCommand -= OnExecutingCommandEventHandler;
			}
		}

		/// <summary>
		/// Setting IsMenuOpened to false here runs OnMenuClosed. That unsubscribes this same
		/// handler from the command that is raising the event.
		/// </summary>
		void OnExecutingCommandEventHandler(object sender, EventArgs e)
		{
			IsMenuOpened = false;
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
