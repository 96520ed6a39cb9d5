/*
 * Keeps a bounded history of undoable actions and replays them backwards or forwards, either on
 * request or through Ctrl+Z and Ctrl+Y. RegisterActionAsync appends an action to the undo list and
 * empties the redo list. Undoing moves the newest undo entry onto the redo list, and redoing moves
 * it back, but only after the action's own UndoAsync or RedoAsync completes without throwing. All
 * three operations hold one async lock, so they run one at a time. The lists are immutable and
 * replaced as a whole, so the getters read a consistent list without taking the lock.
 */
using System;

using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Threading;

using sybelio.Diagnostics;

using JetBrains.Annotations;

using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Connecter.Model
{
    [UsedImplicitly]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUndoManager))]
    [Export(typeof(IApplicationComponent))]
    internal class UndoManager : ApplicationComponentBase, IUndoManager
    {
        /// <summary>
        /// Cap on the undo history. With 50 entries, registering one more first drops entry 0, the
        /// oldest, so the count stays at 50. Undo and redo only move entries between the lists, so
        /// both lists together never hold more than 50.
        /// </summary>
        private const int MaxActionsInHistoryCount = 50;

        private readonly AsyncLock mLock;
        private readonly IKeyboardService mKeyboardService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// The last element is the newest action and is the one the next undo takes.
        /// </summary>
        private ImmutableList<IUndoAction> mUndoActionsHistory;
        /// <summary>
        /// The last element is the action undone most recently and is the first to be redone.
        /// </summary>
        private ImmutableList<IUndoAction> mRedoActionsHistory;

        public bool CanUndo
        {
            get
            {
                return mUndoActionsHistory.Count > 0;
            }
        }

        public bool CanRedo
        {
            get
            {
                return mRedoActionsHistory.Count > 0;
            }
        }

        public UndoActionInfo NextUndoActionInfo
        {
            get
            {
                IUndoAction action = mUndoActionsHistory.LastOrDefault();

                return action?.ActionInfo;
            }
        }

        public UndoActionInfo NextRedoActionInfo
        {
            get
            {
                IUndoAction action = mRedoActionsHistory.LastOrDefault();

                return action?.ActionInfo;
            }
        }

        /// <summary>
        /// True while an undo or a redo is being carried out; the redo path sets it too.
        /// </summary>
        public bool HasUndoActionRunning { get; private set; }

        [ImportingConstructor]
        public UndoManager(IKeyboardService keyboardService, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mLock = new AsyncLock();

            mKeyboardService = keyboardService;
            mPopupNotificationsQueue = popupNotificationsQueue;

            mUndoActionsHistory = ImmutableList<IUndoAction>.Empty;
            mRedoActionsHistory = ImmutableList<IUndoAction>.Empty;
        }

        /// <summary>
        /// Hooks Ctrl+Z and Ctrl+Y to undo and redo; until this runs, only direct calls reach the
        /// history.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            base.Initialize();

            mKeyboardService.RegisterHandler(Key.Z, ModifierKeys.Control, OnUndoKeyCombinationHandler);
            mKeyboardService.RegisterHandler(Key.Y, ModifierKeys.Control, OnRedoKeyCombinationHandler);

            return AppComponentInitResult.Keep;
        }

        public Task UndoAsync()
        {
            return UndoIfActionMatchesAsync(expectedActionInfo: null);
        }

        public Task RedoAsync()
        {
            return RedoIfActionMatchesAsync(expectedActionInfo: null);
        }

        /// <summary>
        /// A null expectedActionInfo undoes whatever is newest. Otherwise the undo happens only
        /// when the newest action's Guid equals the expected one, so an action registered later is
        /// never undone in its place. A mismatch or an empty history returns silently.
        /// </summary>
        public async Task UndoIfActionMatchesAsync(UndoActionInfo expectedActionInfo)
        {
            using (IDisposable actionMutextLock = await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                if (mUndoActionsHistory.Count == 0)
                {
                    // We have nothing to undo.....
                    return;
                }

                IUndoAction nextActionToUndo = mUndoActionsHistory.Last();

                if (expectedActionInfo != null && nextActionToUndo.ActionInfo.Guid != expectedActionInfo.Guid)
                {
                    // Next undo action does NOT match expected action.....
                    return;
                }

                HasUndoActionRunning = true;

                try
                {
                    await nextActionToUndo.UndoAsync().ConfigureAwait(false);

                    // The lists change only after UndoAsync succeeds. If it throws, the action
                    // stays on the undo list, and the error is logged and shown rather than passed
                    // to the caller.
                    mRedoActionsHistory = mRedoActionsHistory.Add(nextActionToUndo);
                    mUndoActionsHistory = mUndoActionsHistory.Remove(nextActionToUndo);

                    mPopupNotificationsQueue.PushNotification("UNDO SUCCESSFUL");
                }
                catch (Exception error)
                {
                    Log.Error(error, "Error while udoing action");
                    mPopupNotificationsQueue.PushNotificationWithIcon("Error while undoing action", "MessageDialogErrorIconGeometry");
                }
                finally
                {
                    HasUndoActionRunning = false;
                }
            }
        }

        /// <summary>
        /// Works like UndoIfActionMatchesAsync on the redo list; a successful redo puts the action
        /// back on top of the undo list.
        /// </summary>
        public async Task RedoIfActionMatchesAsync(UndoActionInfo expectedActionInfo)
        {
            using (IDisposable actionMutextLock = await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                if (mRedoActionsHistory.Count == 0)
                {
                    // We have nothing to redo.....
                    return;
                }

                IUndoAction nextActionToRedo = mRedoActionsHistory.Last();

                if (expectedActionInfo != null && nextActionToRedo.ActionInfo.Guid != expectedActionInfo.Guid)
                {
                    // Next redo action does NOT match expected action.....
                    return;
                }

                HasUndoActionRunning = true;

                try
                {
                    await nextActionToRedo.RedoAsync().ConfigureAwait(false);

                    mUndoActionsHistory = mUndoActionsHistory.Add(nextActionToRedo);
                    mRedoActionsHistory = mRedoActionsHistory.Remove(nextActionToRedo);

                    mPopupNotificationsQueue.PushNotification("REDO SUCCESSFUL");
                }
                catch (Exception error)
                {
                    Log.Error(error, "Error while redoing action");
                    mPopupNotificationsQueue.PushNotificationWithIcon("Error while redoing action", "MessageDialogErrorIconGeometry");
                }
                finally
                {
                    HasUndoActionRunning = false;
                }
            }
        }

        /// <summary>
        /// Appends to the undo history and clears the redo history.
        /// </summary>
        public async Task RegisterActionAsync(IUndoAction action)
        {
            using (IDisposable actionMutextLock = await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Because both lists together hold at most 50 entries, the undo list never exceeds
                // 50, so checking for exactly 50 is enough to trim before adding.
                if (mUndoActionsHistory.Count == MaxActionsInHistoryCount)
                {
                    mUndoActionsHistory = mUndoActionsHistory.RemoveAt(0);
                }

                mUndoActionsHistory = mUndoActionsHistory.Add(action);
                // A new action makes the old redo entries unreachable in order, so they are
                // dropped.
                mRedoActionsHistory = ImmutableList<IUndoAction>.Empty;
            }
        }

        private void OnUndoKeyCombinationHandler()
        {
#pragma warning disable 4014
            this.UndoAsync();
#pragma warning restore 4014
        }

        private void OnRedoKeyCombinationHandler()
        {
#pragma warning disable 4014
            this.RedoAsync();
#pragma warning restore 4014
        }
    }
}
