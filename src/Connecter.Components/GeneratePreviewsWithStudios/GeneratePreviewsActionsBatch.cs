/*
 * Runs a batch of preview-generation actions and returns their results. Every action is started at
 * once, but each one must first acquire a shared async lock, so the actions run one after another.
 * The results come back in the same order as the input actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Common;
using Connecter.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios;

internal class GeneratePreviewsActionsBatch
{
    private readonly IReadOnlyList<GeneratePreviewWithStudioAction> mActions;
    /// <summary>
    /// Supplied by the caller, so other batches built with the same lock instance are serialized
    /// against this one as well.
    /// </summary>
    private readonly AsyncLock mActionsAsyncLock;

    public GeneratePreviewsActionsBatch(AsyncLock actionsAsyncLock, GeneratePreviewWithStudioAction action) : this(actionsAsyncLock, new[] { action })
    {
    }

    public GeneratePreviewsActionsBatch(AsyncLock actionsAsyncLock, IReadOnlyList<GeneratePreviewWithStudioAction> actions)
    {
        this.mActions = actions;
        this.mActionsAsyncLock = actionsAsyncLock;
    }

    public async Task<IEnumerable<GenerateItemPreviewsWithStudioResult>> ExecuteAsync()
    {
        var actionTasks = new List<Task<GenerateItemPreviewsWithStudioResult>>();
        foreach (var action in this.mActions)
        {
            // Not awaited here: each task is already waiting on the lock, and the loop only
            // collects the tasks.
            var actionTask = this.ExecuteActionAsync(action);
            actionTasks.Add(actionTask);
        }

        // If any action throws, WhenAll rethrows and no results are returned; an empty action list
        // yields an empty array.
        await Task.WhenAll(actionTasks).ConfigureAwait(false);
        return actionTasks.Select(x => x.Result).ToArray();
    }

    private async Task<GenerateItemPreviewsWithStudioResult> ExecuteActionAsync(GeneratePreviewWithStudioAction action)
    {
        // The lock is released on dispose, even when the action throws, so later actions can still
        // proceed.
        using (await this.mActionsAsyncLock.AcquireLockAsync().ConfigureAwait(false))
        {
            return await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
