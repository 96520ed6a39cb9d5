/*
 * Back/forward history of navigation actions with a cursor index. InsertAction drops entries ahead
 * of the cursor and appends the new one, dropping the oldest entry when the cap is reached.
 * MoveForward and MoveBackward walk from the cursor and remove invalid entries, along with
 * neighbours that become duplicates after a removal. They pass over entries that ask to be skipped
 * or fail to execute, and stop at the first one that executes. The history follows only the
 * current action's start and finish events and uses them to call OnNavigatedFrom on the last
 * active action and OnNavigatedTo on the new one. Every removed action is disposed.
 */
namespace Connecter.Components.Navigation
{
    using System.Linq;
    using System.Collections.Generic;

    internal class NavigationActionsHistory
    {
        private readonly int mMaxActionsCount;
        private readonly List<INavigationAction> mActions;

        private INavigationAction mCurrentAction;
        private INavigationAction mLastActiveAction;

        /// <summary>
        /// -1 means no cursor: the history is empty or was emptied by removals.
        /// </summary>
        private int mCurrentNavigationCommandIndex = -1;

        public int ActionsCount => mActions.Count;

        public bool IsEmtpy => ActionsCount == 0;
        public bool HasActions => ActionsCount > 0;

        public bool HasCurrentAction => !(CurrentAction == null);
        /// <summary>
        /// Needs at least two entries, so a lone entry never reports a next one even with the
        /// cursor at 0.
        /// </summary>
        public bool HasNextAction =>
            mActions.Count > 1 &&
            mCurrentNavigationCommandIndex < mActions.Count - 1;

        public bool HasPrevAction =>
            mActions.Count > 1 &&
            mCurrentNavigationCommandIndex > 0;

        public bool CanMoveForward =>
            mCurrentNavigationCommandIndex > -1 &&
            mCurrentNavigationCommandIndex < mActions.Count - 1;

        public bool CanMoveBackward =>
            mCurrentNavigationCommandIndex > 0;

        public INavigationAction CurrentAction
        {
            get => mCurrentAction;
            // Setting the current action moves the Started and Finished subscriptions from the old
            // action to the new one.
            private set
            {
                if (mCurrentAction != null)
                {
                    mCurrentAction.ActionStarted -= OnCurrentActionStartedEventHandler;
                    mCurrentAction.ActionFinished -= OnCurrentActionFinishedEventHandler;
                }

                mCurrentAction = value;

                if (mCurrentAction != null)
                {
                    mCurrentAction.ActionStarted += OnCurrentActionStartedEventHandler;
                    mCurrentAction.ActionFinished += OnCurrentActionFinishedEventHandler;
                }
            }
        }

        public INavigationAction NextAction
        {
            get
            {
                if (HasNextAction)
                {
                    return mActions[mCurrentNavigationCommandIndex + 1];
                }

                return null;
            }
        }

        public NavigationActionsHistory(int maxActionsCount)
        {
            mMaxActionsCount = maxActionsCount;
            mActions = new List<INavigationAction>();
        }

        public void InsertAction(INavigationAction action)
        {
            if (mActions.Count == 0)
            {
                mActions.Add(action);
                mCurrentNavigationCommandIndex = 0;
                CurrentAction = mActions[mCurrentNavigationCommandIndex];
            }
            else
            {
                // Inserting while not at the end discards every entry after the cursor, as browser
                // history does.
                if (mCurrentNavigationCommandIndex != mActions.Count - 1)
                {
                    RemoveActionsFromTheCurrentToTheEnd();
                }

                // At the cap the cursor stays put while the list shifts. With cap 3, [a,b,c] and
                // the cursor at 2, inserting d removes a, giving [b,c], then appends, giving
                // [b,c,d], and index 2 now points to d.
                if (mActions.Count == mMaxActionsCount)
                {
                    RemoveFirstAction();
                    mActions.Add(action);
                }
                else
                {
                    mActions.Add(action);
                    mCurrentNavigationCommandIndex = mActions.Count - 1;
                }

                CurrentAction = mActions[mCurrentNavigationCommandIndex];
            }

            // The inserted action becomes active and last active without being executed.
            if (CurrentAction != null)
            {
                CurrentAction.OnNavigatedTo();
                mLastActiveAction = CurrentAction;
            }
        }

        public bool MoveForward()
        {
            bool moveSucceeded = false;

            if (CanMoveForward)
            {
                int index = mCurrentNavigationCommandIndex;
                while (mActions.Count > 0)
                {
                    // At the last index the index is not advanced; the check at the loop bottom
                    // then ends the walk.
                    if (index != mActions.Count - 1)
                    {
                        index++;
                    }

                    // Assigning CurrentAction before the checks subscribes to its events, so
                    // Execute's start and finish switch the OnNavigatedFrom/To pair.
                    CurrentAction = mActions[index];
                    if (!CurrentAction.IsValid)
                    {
                        // Removal only touches entries at or after index, all past the cursor, so
                        // the cursor needs no adjustment here.
                        RemoveAction(CurrentAction, DuplicateActionsRemoveDirection.Next);

                        if (mActions.Count == 0)
                        {
                            mCurrentNavigationCommandIndex = -1;
                            break;
                        }

                        if (index != 0)
                        {
                            // Step back one so that the increment at the loop top lands on the
                            // entry that slid into the removed slot. Example: [a,b,c,d] with
                            // cursor 0; b is invalid, giving [a,c,d], index 0, and the next pass
                            // tries c.
                            index--;
                        }
                    }
                    else
                    {
                        // Skipped entries are never executed, and an Execute that returns false
                        // (an exception) lets the walk go on to the next entry.
                        if (!CurrentAction.ShouldSkipAction && CurrentAction.Execute())
                        {
                            mCurrentNavigationCommandIndex = index;
                            moveSucceeded = true;
                            break;
                        }
                    }

                    // Ends the walk once the last entry has been tried, or when a removal leaves
                    // index at the new last position.
                    if (index >= mActions.Count - 1)
                    {
                        break;
                    }
                }

                // A failed move leaves the step at the cursor current, not the last one tried.
                if (!moveSucceeded)
                {
                    CurrentAction = (mCurrentNavigationCommandIndex > -1) ? mActions[mCurrentNavigationCommandIndex] : null;
                }
            }

            return moveSucceeded;
        }

        public bool MoveBackward()
        {
            bool moveSucceeded = false;

            if (CanMoveBackward)
            {
                int index = mCurrentNavigationCommandIndex;
                while (mActions.Count > 0)
                {
                    if (index != 0)
                    {
                        index--;
                    }

                    CurrentAction = mActions[index];
                    if (!CurrentAction.IsValid)
                    {
                        // Previous-direction removal takes this entry and any duplicates before
                        // it, all below the cursor.
                        int removedActionsCount = RemoveAction(CurrentAction, DuplicateActionsRemoveDirection.Previous);

                        if (mActions.Count == 0)
                        {
                            mCurrentNavigationCommandIndex = -1;
                            break;
                        }

                        // One above the entry below the removed ones, so the decrement at the
                        // loop top lands on it (as MoveForward steps back after a removal).
                        index -= removedActionsCount - 1;
                        // Every removed entry lay below the cursor, so the cursor shifts down by
                        // the same count to stay on the same action.
                        mCurrentNavigationCommandIndex -= removedActionsCount;
                    }
                    else
                    {
                        if (!CurrentAction.ShouldSkipAction && CurrentAction.Execute())
                        {
                            mCurrentNavigationCommandIndex = index;
                            moveSucceeded = true;
                            break;
                        }
                    }

                    // Ends once index 0 has been tried.
                    if (index < 1)
                    {
                        break;
                    }
                }

                // A failed move leaves the step at the cursor current, not the last one tried.
                if (!moveSucceeded)
                {
                    CurrentAction = (mCurrentNavigationCommandIndex > -1) ? mActions[mCurrentNavigationCommandIndex] : null;
                }
            }

            return moveSucceeded;
        }

        public void SetNextActionAsCurrentWithoutExecutingIt()
        {
            if (HasNextAction)
            {
                mCurrentNavigationCommandIndex++;
                if (CurrentAction != null)
                {
                    CurrentAction.OnNavigatedFrom();
                }

                // The cursor advances without Execute; the OnNavigatedFrom/To calls that the
                // events would normally trigger are made by hand here.
                CurrentAction = mActions[mCurrentNavigationCommandIndex];
                if (CurrentAction != null)
                {
                    CurrentAction.OnNavigatedTo();
                }

                // Drops any entries after the new current, so it becomes the last entry.
                if (mCurrentNavigationCommandIndex < mActions.Count - 1)
                {
                    RemoveActionsFromTheCurrentToTheEnd();
                }
            }
        }

        private void RemoveFirstAction()
        {
            INavigationAction firstAction = mActions.FirstOrDefault();
            if (firstAction != null)
            {
                RemoveAction(firstAction, DuplicateActionsRemoveDirection.None);
            }
        }

        private void RemoveActionsFromTheCurrentToTheEnd()
        {
            // Only entries after the cursor are removed; the entry at the cursor stays.
            int fromIndex = mCurrentNavigationCommandIndex + 1;
            List<INavigationAction> actionsToRemove = new List<INavigationAction>();
            for (int i = fromIndex; i < mActions.Count; i++)
            {
                // Collected first, because removing while indexing would shift the later entries.
                actionsToRemove.Add(mActions[i]);
            }

            foreach (var actionToRemove in actionsToRemove)
            {
                RemoveAction(actionToRemove, DuplicateActionsRemoveDirection.None);
            }
        }

        private int RemoveAction(INavigationAction action, DuplicateActionsRemoveDirection duplicateActionsRemoveDirection)
        {
            int removedActionsCount = 0;
            // On an empty list nothing is removed and 0 is returned.
            if (mActions.Any())
            {
                RemoveAction(action, duplicateActionsRemoveDirection, ref removedActionsCount);
            }

            return removedActionsCount;
        }

        private void RemoveAction(INavigationAction action, DuplicateActionsRemoveDirection duplicateActionsRemoveDirection, ref int removedActionsCount)
        {
            // Clearing the reference keeps the event handlers from calling OnNavigatedFrom on an
            // action that is about to be disposed.
            if (mLastActiveAction != null && mLastActiveAction.Equals(action))
            {
                mLastActiveAction = null;
            }

            int index = mActions.IndexOf(action);
            // Taken before removal, so it describes the removed entry's old position. Afterwards
            // mActions[index] is the entry that followed it and mActions[index-1] the one before.
            bool isBetweenFirstAndLastIndex = index.IsBetweenFirstAndLastIndex(mActions);
            RemoveAndDisposeActionAt(index);
            removedActionsCount++;

            if (duplicateActionsRemoveDirection != DuplicateActionsRemoveDirection.None)
            {
                if (isBetweenFirstAndLastIndex)
                {
                    INavigationAction currentAction = mActions[index];
                    INavigationAction prevAction = mActions[index - 1];

                    // If the two neighbours now restore the same state, one of them goes. Next
                    // removes the later one and Previous the earlier one, and the recursion
                    // repeats until the neighbours differ, counting each removal.
                    if (currentAction.RepresentSameStateAs(prevAction))
                    {
                        if (duplicateActionsRemoveDirection == DuplicateActionsRemoveDirection.Next)
                        {
                            RemoveAction(currentAction, duplicateActionsRemoveDirection, ref removedActionsCount);
                        }
                        else
                        {
                            RemoveAction(prevAction, duplicateActionsRemoveDirection, ref removedActionsCount);
                        }
                    }
                }
            }
        }

        private void RemoveAndDisposeActionAt(int index)
        {
            INavigationAction actionToRemove = mActions[index];
            mActions.RemoveAt(index);
            // The action is disposed after leaving the list, which also detaches any handlers it
            // attached.
            actionToRemove.Dispose();
        }

        private void OnCurrentActionStartedEventHandler(object sender, System.EventArgs e)
        {
            // The previously active action is told it is left before the new action changes state.
            if (mLastActiveAction != null)
            {
                mLastActiveAction.OnNavigatedFrom();
            }
        }

        private void OnCurrentActionFinishedEventHandler(object sender, System.EventArgs e)
        {
            // The sender, the action that just finished, becomes the last active one.
            INavigationAction action = (INavigationAction)sender;
            action.OnNavigatedTo();
            mLastActiveAction = action;
        }

        private enum DuplicateActionsRemoveDirection
        {
            None,
            Next,
            Previous
        }
    }
}
