using System;
using System.Threading.Tasks;
using System.Timers;
using Connecter.Threading;

namespace Connecter.Components.Integration
{
	/// <summary>
	/// Awaits the specified interval time, then stops the associated session.
	/// </summary>
	internal class AutoStopSessionWatcher
	{
		/// <summary>
		/// Asynchronous lock with which to synchronize stopping the watcher.
		/// </summary>
		private readonly AsyncLock mLock;
		/// <summary>
		/// Rules governing automatic stopping the session.
		/// </summary>
		private readonly AutoStopSettings mAutoStopSettings;
		/// <summary>
		/// Delegate to call when it is time to stop the session associated with this watcher.
		/// This is called whilst <see cref="mLock"/> is acquired.
		/// </summary>
		private readonly Action<AutoStopSessionWatcher> mStopAction;
		/// <summary>
		/// <see langword="true"/> if <see cref="Stop"/> has been called, otherwise <see langword="false"/>.
		/// </summary>
		private volatile bool mHasStopped;
		/// <summary>
		/// Used to time the automatic stopping of a session.
		/// </summary>
		private Timer mAutoStopTimer;
		/// <summary>
		/// The ID of the session to automatically stop.
		/// </summary>
		public int SessionID { get; private set; }

		/// <summary>
		/// Creates a new <see cref="AutoStopSessionWatcher"/> object
		/// </summary>
		/// <param name="sessionID">The ID of the session to automatically stop.</param>
		/// <param name="lck">Asynchronous lock with which to synchronize stopping the watcher.</param>
		/// <param name="autoStopSettings">Rules governing automatic stopping the session.</param>
		/// <param name="stopAction">Delegate to call when it is time to stop the session associated with this watcher.</param>
		public AutoStopSessionWatcher( int sessionID, AsyncLock lck, AutoStopSettings autoStopSettings, Action<AutoStopSessionWatcher> stopAction )
		{
			SessionID = sessionID;
			this.mLock = lck;
			this.mAutoStopSettings = autoStopSettings;
			this.mStopAction = stopAction;
		}

		/// <summary>
		/// Starts the watcher.
		/// </summary>
		public void Start()
		{
			// Once stopped, the watcher cannot be started again.
			if ( this.mHasStopped )
				return;
			// System.Timers.Timer repeats by default, so Elapsed fires every interval until Stop
			// runs. The interval must be above zero and at most Int32.MaxValue milliseconds; for
			// example, 30 minutes gives 1,800,000.
			this.mAutoStopTimer = new Timer ( this.mAutoStopSettings.Interval.TotalMilliseconds );
			this.mAutoStopTimer.Elapsed += OnAutoStopTimerElapsedEventHandler;
			this.mAutoStopTimer.Start ();
		}

		/// <summary>
		/// Stops the watcher and cancels automatic stopping of the session.
		/// </summary>
		public void Stop()
		{
			if ( this.mHasStopped )
				return;
			// Set before the timer is torn down, so a tick already in flight sees it and returns.
			this.mHasStopped = true;

			if ( this.mAutoStopTimer != null )
			{
				this.mAutoStopTimer.Elapsed -= OnAutoStopTimerElapsedEventHandler;
				this.mAutoStopTimer.Stop ();
				this.mAutoStopTimer.Dispose ();
				this.mAutoStopTimer = null;
			}
		}

		/// <summary>
		/// Called when the auto stop interval has elapsed, and so it is time to automatically stop the session.
		/// </summary>
		/// <param name="sender">Object raising the event.</param>
		/// <param name="e">Event arguments.</param>
		private async void OnAutoStopTimerElapsedEventHandler( object sender, ElapsedEventArgs e )
		{
			// Skips taking the lock for a tick that arrives after Stop.
			if ( mHasStopped )
				return;
			// The code after the await can run on any thread-pool thread.
			using ( await mLock.AcquireLockAsync().ConfigureAwait ( false ) )
			{
				// Stop may have run while this handler waited for the lock, so the flag is checked
				// again before acting.
				if ( mHasStopped )
					return;
				this.mStopAction ( this );
			}
		}
	}
}
