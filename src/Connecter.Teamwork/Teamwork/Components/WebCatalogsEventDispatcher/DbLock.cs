/*
 * Holds one granted database lock and keeps it alive: a repeating timer pushes the lock's expiry
 * forward through LocksDbService. Disposal stops the timer, unlocks the lock with retries and
 * reports the release through a callback, which lets an owner such as Locker drop its entry.
 * Renewal starts in the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class DbLock : IDisposable
    {
        private readonly LocksDbService mLocksDbService;
        private readonly string mLockID;
        private readonly string mLockType;
        private readonly Action<DbLock> mOnLockReleased;
        /// <summary>
        /// Volatile because the timer handler reads these flags on thread-pool threads while
        /// Dispose may run on another thread.
        /// </summary>
        private volatile bool mIsDisposed;
        private volatile bool mIsUpdating;
        private System.Timers.Timer mLockExpiresAtUpdateTimer;

        // =========================================================================================
        // Constructors
        // =========================================================================================
        public DbLock(string lockID, string lockType, LocksDbService locksDbService, Action<DbLock> onLockReleased)
        {
            mLocksDbService = locksDbService;
            mLockID = lockID;
            mLockType = lockType;
            mOnLockReleased = onLockReleased;
            mLockExpiresAtUpdateTimer = new System.Timers.Timer();

            // Fires START_PRELONGING_PERIOD before a LOCK_PERIOD would run out; if those were 60 s
            // and 10 s, it would tick every 50 s. The timer repeats by default until Dispose.
            mLockExpiresAtUpdateTimer.Interval = (LockerSettings.LOCK_PERIOD - LockerSettings.START_PRELONGING_PERIOD).TotalMilliseconds;
            mLockExpiresAtUpdateTimer.Elapsed += OnLockExpiresAtUpdateTimerElapsedEventHandler;
            mLockExpiresAtUpdateTimer.Start();
        }

        // =========================================================================================
        // Native functions
        // =========================================================================================
        public void Dispose()
        {
            // Repeated calls are no-ops, so unlocking and the callback happen at most once.
            if (mIsDisposed) return;
            mIsDisposed = true;

            try
            {
                if (mLockExpiresAtUpdateTimer != null)
                {
                    mLockExpiresAtUpdateTimer.Elapsed -= OnLockExpiresAtUpdateTimerElapsedEventHandler;
                    mLockExpiresAtUpdateTimer.Stop();
                    mLockExpiresAtUpdateTimer.Dispose();
                    mLockExpiresAtUpdateTimer = null;
                } 
            }
            finally
            {
                ReleaseLock();
                mOnLockReleased(this);
            }
        }

        private void ReleaseLock()
        {
            // Up to five attempts with a blocking one-second sleep after each failure; after five
            // failures it returns without reporting an error.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    mLocksDbService.UnlockResource(mLockType, mLockID);
                    break;
                }
                catch (Exception) { }
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        private async void OnLockExpiresAtUpdateTimerElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            // Skips a tick while an earlier renewal, with its retries, is still running.
            if (mIsDisposed || mIsUpdating) return;
            mIsUpdating = true;

            try
            {
                for (int i = 0; i < 3; i++)
                {
                    // The new expiry is a full LOCK_PERIOD plus START_PRELONGING_PERIOD from now;
                    // with 60 s and 10 s, the expiry moves to now + 70 s while the next tick comes
                    // in 50 s.
                    var newDate = DateTime.UtcNow.Add(LockerSettings.LOCK_PERIOD + LockerSettings.START_PRELONGING_PERIOD);

                    try
                    {
                        await mLocksDbService.UpdateLockAsync(mLockType, mLockID, newDate).ConfigureAwait(false);
                        break;
                    }
                    catch (Exception) { }

                    await Task.Delay(LockerSettings.LOCK_RETRY_INTERVAL).ConfigureAwait(false);
                }
            }
            finally
            {
                mIsUpdating = false;
            }
        }
    }
}
