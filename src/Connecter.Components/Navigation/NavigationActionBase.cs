/*
 * Base class for navigation history entries. Execute wraps the subclass's OnExecute with
 * ActionStarted and ActionFinished events and an IsExecuting flag, and turns any exception into a
 * logged false result. RepresentSameStateAs checks the runtime type before handing off to the
 * typed comparison. Dispose runs OnDispose at most once.
 */
namespace Connecter.Components.Navigation
{
    using System;
    using Model;

    internal abstract class NavigationActionBase<TAction> : INavigationAction
        where TAction : class, INavigationAction
    {
        private bool mIsDisposed;

        protected readonly ICurrentStateService mCurrentStateService;

        public event EventHandler ActionStarted;
        public event EventHandler ActionFinished;

        public bool IsExecuting { get; private set; }
        public virtual bool IsValid => true;

        public abstract bool IsStateServiceInThisActionState();
        public virtual bool ShouldSkipAction => false;
        protected abstract void OnExecute();
        protected abstract bool RepresentSameStateAsCore(TAction action);

        public NavigationActionBase(ICurrentStateService currentStateService)
        {
            mCurrentStateService = currentStateService;
        }

        public bool Execute()
        {
            // IsExecuting is already true while the ActionStarted handlers run, and the finally
            // block resets it even when an exception is thrown.
            IsExecuting = true;
            try
            {
                this.RaiseActionStarted();
                this.OnExecute();
                // ActionFinished is raised only when OnExecute returns normally. An exception,
                // including one thrown by a handler, leaves Started raised without Finished, and
                // Execute returns false.
                this.RaiseActionFinished();
                return true;
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while reverting state");
            }
            finally
            {
                IsExecuting = false;
            }

            return false;
        }

        public virtual void OnNavigatedTo()
        {
        }

        public virtual void OnNavigatedFrom()
        {
        }

        public bool RepresentSameStateAs(INavigationAction action)
        {
            TAction typedAction = action as TAction;
            // An action of another type is never the same state; the result is false rather than
            // an exception.
            if (typedAction == null)
            {
                return false;
            }

            return this.RepresentSameStateAsCore((TAction)action);
        }

        private void RaiseActionStarted()
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            EventHandler handler = this.ActionStarted;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        private void RaiseActionFinished()
        {
            EventHandler handler = this.ActionFinished;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            // A repeated Dispose returns here, so OnDispose runs only once.
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;
            OnDispose();
            System.GC.SuppressFinalize(this);
        }
    }
}
