namespace Connecter.Model.Navigation
{
	using System;

	/// <summary>
	/// Base for back/forward steps. TAction is the concrete subclass, and Equals uses it to match
	/// only steps of the same type.
	/// </summary>
	internal abstract class NavigationActionBase<TAction> : INavigationAction
		where TAction : class
	{
		private bool mIsDisposed;

		protected readonly ICurrentStateService mCurrentStateService;
		
		public virtual bool IsValid
		{
			get { return true; }
		}

		public virtual bool ShouldSkipAction
		{
			get { return false; }
		}

		public bool IsExecuting { get; private set; }

		public event EventHandler ActionStarted;
		public event EventHandler ActionFinished;

		#region abstract members

		public abstract bool IsStateServiceInThisActionState();
		protected abstract void OnExecute();

		#endregion

		#region Constructor

		public NavigationActionBase(ICurrentStateService currentStateService)
		{
			mCurrentStateService = currentStateService;
		}

		#endregion

		#region Execute

		/// <summary>
		/// Returns false when OnExecute or a handler throws. The exception is logged and
		/// ActionFinished is not raised.
		/// </summary>
		public bool Execute()
		{
			IsExecuting = true;

			try
			{
				RaiseActionStarted();
				OnExecute();
				RaiseActionFinished();

				return true;
			}
			catch (Exception ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while reverting state");
			}
			finally
			{
				// IsExecuting is reset even on failure, so it is true only while OnExecute and the
				// event handlers run.
				IsExecuting = false;
			}
			return false;
		}

		#endregion

		public virtual void OnNavigatedTo() { }

		public virtual void OnNavigatedFrom() { }

		private void RaiseActionStarted()
		{
			var handler = ActionStarted;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void RaiseActionFinished()
		{
			var handler = ActionFinished;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#region IEquatable
		
		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>.
		/// </summary>
		/// <param name="other">The <see cref="INavigationAction"/> to compare with the current <see cref="INavigationAction"/>.</param>
		/// <returns>
		/// true if the specified <see cref="INavigationAction"/> is equal to the current <see cref="INavigationAction"/>.
		/// </returns>
		public bool Equals(INavigationAction other)
		{
			var action = other as TAction;
			if (action == null)
			{
				return false;
			}

			//Check whether the objects are the same object.
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return EqualsCore(action);
		}

		public override bool Equals(object other)
		{
			return Equals(other as INavigationAction);
		}

		/// <summary>
		/// By default two steps are equal only when they are the same instance. Subclasses that
		/// override this must keep GetHashCode consistent.
		/// </summary>
		protected virtual bool EqualsCore(TAction action)
		{
			//We are only interested in comparing different instances of the same action type. Everything else is not wanted.
			return ReferenceEquals(this, action);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			// Dispose is idempotent, so OnDispose runs at most once.
			if (mIsDisposed)
			{
				return;
			}

			mIsDisposed = true;
			OnDispose();
		}

		protected virtual void OnDispose()
		{
		}
		#endregion
	}
}
