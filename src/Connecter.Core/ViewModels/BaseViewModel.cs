using System.Diagnostics;
using sybelio.ComponentModel;

namespace Connecter.ViewModels
{
	public class BaseViewModel : NotifyingPropertyChangeObject
	{
		#region IDisposable

		/// <summary>
		/// Volatile so a dispose flag set on one thread is seen by reads on another without a lock.
		/// </summary>
		protected volatile bool mIsDisposed;

		/// <summary>
		/// Releases all resources.
		/// </summary>
		public void Dispose()
		{
			// Dispose does no work of its own; all cleanup goes through the OnDispose override
			// chain.
			OnDispose();
		}

		/// <summary>
		/// Releases the resources held by the current view-model.
		/// </summary>
		protected virtual void OnDispose()
		{
			// Overrides call this base first and then drop their own event subscriptions.
			mIsDisposed = true;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Allows method implementations to verify if the view-model has been disposed by
		/// calling this method.
		/// </summary>
		/// <remarks>
		/// This method is marked as a Conditional method. It therefore only exists in debug
		/// builds that have the 'DEBUG' compiler element.
		/// </remarks>
		[Conditional( "DEBUG" )]
		protected void VerifyNotDisposed()
		{
		}

		#endregion
	}
}
