/*
 * Tracks whether an atomic selection is in progress and raises Started or Ended when Start or End
 * is called. The flag is set before the event fires, so handlers already see the new state.
 */
using sybelio;

namespace Connecter.Controls
{
	public class AtomicSelection
	{
		public bool IsInAtomicSelection
		{
			get;
			private set;
		}

		private SingleValueEventArgs<object> mEmptyArgs;

		public event SingleValueArgsEventHandler<object> Started;

		public event SingleValueArgsEventHandler<object> Ended;

		public AtomicSelection()
		{
			mEmptyArgs = new SingleValueEventArgs<object>(new object());
		}

		public void Start( object param = null )
		{
			this.IsInAtomicSelection = true;
			OnStarted( param );
		}

		public void End( object param = null )
		{
			this.IsInAtomicSelection = false;
			OnEnded( param );
		}

		private void OnStarted( object param )
		{
			var temp = this.Started;
			if( temp != null )
			{
				// A null param reuses the single shared mEmptyArgs, which wraps a plain object, so
				// handlers never receive null as the value.
				var args = param != null ? new SingleValueEventArgs<object>( param ) : mEmptyArgs;
				temp( this, args );
			}
		}

		private void OnEnded( object param )
		{
			var temp = this.Ended;
			if( temp != null )
			{
				var args = param != null ? new SingleValueEventArgs<object>( param ) : mEmptyArgs;
				temp( this, args );
			}
		}
	}
}
