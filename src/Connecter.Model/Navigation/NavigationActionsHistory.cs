/*
 * Keeps a bounded back/forward list of navigation steps, with an index that points at the current
 * one. A new step first discards any forward entries and is then appended. MoveForward and
 * MoveBackward walk toward a neighbour, drop invalid steps, pass over skippable ones and stop at
 * the first step that executes. Removed steps are disposed, and when a removal leaves two equal
 * steps side by side, one of them is removed too. The current step's ActionStarted and
 * ActionFinished events drive the OnNavigatedFrom and OnNavigatedTo calls, while mLastActiveAction
 * tracks the step that last received OnNavigatedTo.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.Navigation
{
    internal class NavigationActionsHistory
    {
        private readonly int mMaxActionsCount;

        private readonly List<INavigationAction> mActions;

        /// <summary>
        /// Step that last received OnNavigatedTo. It is cleared when an equal step is removed, so
        /// the removed step is not notified later.
        /// </summary>
        private INavigationAction mLastActiveAction;

        /// <summary>
        /// A value of -1 means the list is empty, or that every step was dropped during a move.
        /// </summary>
        private int mCurrentNavigationCommandIndex = -1;

        private INavigationAction mCurrentAction;
        public bool HasCurrentAction { get { return !(CurrentAction == null); } }
        /// <summary>
        /// Both properties need at least two entries, so a single step has neither a next nor a
        /// previous one.
        /// </summary>
        public bool HasNextAction { get { return (mActions.Count > 1 && mCurrentNavigationCommandIndex < mActions.Count - 1); } }
        public bool HasPrevAction { get { return (mActions.Count > 1 && mCurrentNavigationCommandIndex > 0); } }

        public INavigationAction CurrentAction
        {
            get { return mCurrentAction; }
            // Moves the ActionStarted/ActionFinished subscriptions from the old current step to
            // the new one, so only the current step's events reach the handlers below.
            private set
            {
                if (mCurrentAction != null)
                {
                    mCurrentAction.ActionStarted -= this.OnCurrentActionStartedEventHandler;
                    mCurrentAction.ActionFinished -= this.OnCurrentActionFinishedEventHandler;
                }

                mCurrentAction = value;

                if (mCurrentAction != null)
                {
                    mCurrentAction.ActionStarted += this.OnCurrentActionStartedEventHandler;
                    mCurrentAction.ActionFinished += this.OnCurrentActionFinishedEventHandler;
                }
            }
        }

        public INavigationAction NextAction
        {
            get { return (HasNextAction) ? mActions[mCurrentNavigationCommandIndex + 1] : null; }
        }

        public NavigationActionsHistory(int maxActionsCount)
        {
            mMaxActionsCount = maxActionsCount;
            mActions = new List<INavigationAction>();
        }

        public void InsertAction(INavigationAction action)
        {
            if(mActions.Count == 0)
            {
                mActions.Add(action);
                mCurrentNavigationCommandIndex = 0;

                CurrentAction = mActions[mCurrentNavigationCommandIndex];
            }
            else
            {
                // Inserting after moving back discards the forward entries. For example, with
                // three steps at index 0, the entries at 1 and 2 are removed before the new step
                // is appended.
                if(mCurrentNavigationCommandIndex != mActions.Count - 1)
                    RemoveActions(mCurrentNavigationCommandIndex + 1);

                // At capacity the oldest entry, at position 0, is dropped, and this branch leaves
                // the index where it was.
                if(mActions.Count == mMaxActionsCount)
                {
                    INavigationAction toRemove = mActions[0];
                    RemoveAction(toRemove, false);
                    mActions.Add(action);
                }
                else
                {
                    mActions.Add(action);
                    mCurrentNavigationCommandIndex = mActions.Count - 1;
                }

                CurrentAction = mActions[mCurrentNavigationCommandIndex];
            }

            // The inserted current step is told it has been navigated to and becomes the last
            // active step.
            if (CurrentAction != null)
            {
                CurrentAction.OnNavigatedTo();
                mLastActiveAction = CurrentAction;
            }
        }

        public bool MoveForward()
        {
            // Example: with [A, B, C] at index 0 and B invalid, B is removed to give [A, C].
            // navigationIndex falls back to 0, the next pass advances to 1 and executes C, and the
            // index ends at 1.
            if(mCurrentNavigationCommandIndex > -1 && mCurrentNavigationCommandIndex < mActions.Count - 1)
            {
                int navigationIndex = mCurrentNavigationCommandIndex;

                while(mActions.Count > 0)
                {
                    if (navigationIndex != mActions.Count - 1)
                        navigationIndex++;

                    CurrentAction = mActions[navigationIndex];

                    if (!CurrentAction.IsValid)
                    {
                        // Passing true makes a merged duplicate the later entry of the pair, which
                        // is the entry that slid into navigationIndex. Decrementing afterwards
                        // lets the next pass land on whatever now fills this slot.
                        RemoveAction(CurrentAction, true);
                        if(mActions.Count == 0)
                        {
                            mCurrentNavigationCommandIndex = -1;
                            break;
                        }
                        else if (navigationIndex != 0)
                            navigationIndex--;
                    }
                    else if (!CurrentAction.ShouldSkipAction && CurrentAction.Execute())
                    {
                        mCurrentNavigationCommandIndex = navigationIndex;
                        return true;
                    }

                    // Reaching the last entry without executing anything ends the walk.
                    if (navigationIndex == mActions.Count - 1) break;
                }

                // When no step executed, CurrentAction goes back to the step at the unchanged
                // index, or becomes null if every step was removed.
                CurrentAction = (mCurrentNavigationCommandIndex > -1) ? mActions[mCurrentNavigationCommandIndex] : null;
            }

            return false;
        }

        public bool MoveBackward()
        {
            if(mCurrentNavigationCommandIndex > 0)
            {
                int navigationIndex = mCurrentNavigationCommandIndex;

                while(mActions.Count > 0)
                {
                    if (navigationIndex != 0)
                        navigationIndex--;

                    CurrentAction = mActions[navigationIndex];
                    if (!CurrentAction.IsValid)
                    {
                        // Removing items below the current position (the step and a merged
                        // duplicate) shifts the current step down by as many places.
                        int countBeforeRemove = mActions.Count;
                        RemoveAction(CurrentAction, false);
                        mCurrentNavigationCommandIndex -= countBeforeRemove - mActions.Count;
                        if(mActions.Count == 0)
                        {
                            mCurrentNavigationCommandIndex = -1;
                            break;
                        }
                    }
                    else if (!CurrentAction.ShouldSkipAction && CurrentAction.Execute())
                    {
                        mCurrentNavigationCommandIndex = navigationIndex;
                        return true;
                    }

                    // The walk ends once position 0 has been tried.
                    if (navigationIndex == 0) break;
                }

                CurrentAction = (mCurrentNavigationCommandIndex > -1) ? mActions[mCurrentNavigationCommandIndex] : null;
            }

            return false;
        }

        /// <summary>
        /// Advances the index without executing the next step, switches the navigation
        /// notifications to it and discards every entry after it.
        /// </summary>
        public void SetNextActionAsCurrent()
        {
            if (HasNextAction)
            {
                mCurrentNavigationCommandIndex++;

                if (CurrentAction != null) CurrentAction.OnNavigatedFrom();
                CurrentAction = mActions[mCurrentNavigationCommandIndex];
                if (CurrentAction != null) CurrentAction.OnNavigatedTo();

                if (mCurrentNavigationCommandIndex < mActions.Count - 1)
                    RemoveActions(mCurrentNavigationCommandIndex + 1);
            }
        }

        private void RemoveActions(int startIndex)
        {
            List<INavigationAction> actionsToRemove = new List<INavigationAction>();

            // Entries are collected first because each removal shifts the positions of the later
            // entries.
            for (int i = startIndex; i < mActions.Count; i++)
                actionsToRemove.Add(mActions[i]);

            foreach (INavigationAction action in actionsToRemove)
                RemoveAction(action, false);
        }

        private void RemoveAction(INavigationAction action, bool removeNextDuplicateAction)
        {
            if (mActions.Count == 0) return;

            if (mLastActiveAction != null && mLastActiveAction.Equals(action))
                mLastActiveAction = null;

            // The lookup is by reference, so an equal but distinct step elsewhere in the list is
            // not the one removed here.
            int toRemoveIndex = mActions.FindIndex(a => ReferenceEquals(a, action));
            RemoveActionAt(toRemoveIndex);

            // Merging example: removing B from [A, B, A2, C], where A equals A2, leaves [A, A2,
            // C], and the flag then removes A2 (true) or A (false). The bounds require an entry
            // after the second member of the pair, so no merge happens when that member is the
            // last entry.
            if(toRemoveIndex > 0 && toRemoveIndex < mActions.Count - 1)
            {
                INavigationAction nextAction = mActions[toRemoveIndex];
                INavigationAction prevAction = mActions[toRemoveIndex - 1];

                if(nextAction.Equals(prevAction))
                {
                    if (removeNextDuplicateAction) RemoveAction(nextAction, removeNextDuplicateAction);
                    else RemoveAction(prevAction, removeNextDuplicateAction);
                }
            }
        }

        private void RemoveActionAt(int index)
        {
            INavigationAction toRemove = mActions[index];
            mActions.RemoveAt(index);

            // INavigationAction converts to IDisposable implicitly, so each removed step is
            // disposed. For AtomicStateNavigationAction this detaches its event handler.
            IDisposable disposable = toRemove;
            if(disposable != null) disposable.Dispose();
        }

        #region Event Handlers

        private void OnCurrentActionStartedEventHandler(object sender, EventArgs e)
        {
            // When the current step starts executing, the previously active step is told it is
            // being navigated away from.
            if(mLastActiveAction != null) mLastActiveAction.OnNavigatedFrom();
        }

        private void OnCurrentActionFinishedEventHandler(object sender, EventArgs e)
        {
            // The step that finished becomes the active one and receives OnNavigatedTo, completing
            // the handover begun in the started handler.
            INavigationAction currentAction = (INavigationAction)sender;
            currentAction.OnNavigatedTo();
            mLastActiveAction = currentAction;
        }
        #endregion

    }
}
