/*
 * Lets a worker searching for duplicate assets pause, resume and be cancelled from another thread,
 * and passes each match to a handler. A ManualResetEventSlim acts as a gate: Pause closes it,
 * PauseIfRequested blocks the worker while it is closed, and Continue or Dispose opens it again.
 * Pause state and disposal are changed under one lock.
 */
using System;
using System.Threading;

namespace Connecter.Components.DuplicateAssetsFinder
{
   internal class DuplicateAssetsFinderProgress : IDuplicateAssetsFinderProgress
   {
      #region Fields

      private readonly object mLock = new object();
      private bool mIsDisposed;

      private readonly ManualResetEventSlim mEvent;
      private readonly IProgress<DuplicateAssetsMatch> mProgress;
      private readonly CancellationTokenSource mTokenSource;

      #endregion

      #region Constructor

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="progressHandler">Progress handler</param>
      public DuplicateAssetsFinderProgress(Action<DuplicateAssetsMatch> progressHandler)
      {
         mTokenSource = new CancellationTokenSource();
         // Progress<T> runs the handler on the SynchronizationContext captured here, or on the
         // thread pool if there is none.
         mProgress = new Progress<DuplicateAssetsMatch>(progressHandler);
         // Starts signaled, so the worker runs until Pause is called.
         mEvent = new ManualResetEventSlim(true);
      }

      #endregion

      #region IDuplicateAssetsFinderProgress implementation

      public CancellationToken CancellationToken { get { return mTokenSource.Token; } }
      public bool IsPaused { get; private set; }

      public bool Pause()
      {
         lock (mLock)
         {
            if (IsPaused || mIsDisposed)
               return false;

            try
            {
               mEvent.Reset();
               IsPaused = true;
               return true;
            }
            catch (Exception ex)
            {
               sybelio.Diagnostics.Log.Error(ex, "Error while trying to pause the auto-assign previews");
            }

            // Reached only if Reset threw, so the finder stays unpaused.
            IsPaused = false;
            return false;
         }
      }

      public void PauseIfRequested()
      {
         ManualResetEventSlim mre = null;
         var token = CancellationToken.None;
         lock (mLock)
         {
            if (mIsDisposed)
               return;

            mre = mEvent;
            token = mTokenSource.Token;
         }

         // Waits outside the lock so that Continue and Dispose can take the lock to set the event.
         // Cancelling the token makes Wait throw OperationCanceledException.
         mre.Wait(token);
      }

      public void Continue()
      {
         lock (mLock)
         {
            if (!IsPaused || mIsDisposed)
               return;

            ReleaseLock();

            IsPaused = false;
         }
      }

      public void Report(DuplicateAssetsMatch match)
      {
         mProgress.Report(match);
      }

      public void Cancel()
      {
         mTokenSource.Cancel();
      }

      public void Dispose()
      {
         lock (mLock)
         {
            if (mIsDisposed)
               return;

            mIsDisposed = true;
            // Opening the gate on dispose lets a blocked worker resume instead of waiting forever.
            IsPaused = false;

            ReleaseLock();
         }
      }

      private void ReleaseLock()
      {
         try
         {
            mEvent.Set();
         }
         catch (Exception ex)
         {
            sybelio.Diagnostics.Log.Error(ex, "Error while trying to release lock");
         }
      }

      #endregion
   }
}
