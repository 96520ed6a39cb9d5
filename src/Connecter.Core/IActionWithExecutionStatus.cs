/*
 * Contracts for long-running actions that report their progress. The base interface holds an
 * action's Guid, status and status message, description, permissions, creation, start and finish
 * times, and current activity text and history. It also has events for status and activity changes
 * and async checks to test or attempt cancellation. The two derived interfaces add ExecuteAsync,
 * with or without a result. A manager lists actions of one type, signals actions that become
 * available, are removed by Guid, start and finish, and can remove finished actions.
 */
using sybelio;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IActionWithExecutionStatus : IActionWithExecutionStatusBase, IContainCreatedAt
    {
        Task ExecuteAsync();
    }

    public interface IActionWithExecutionStatusBase : IContainCreatedAt
    {
        Guid Guid { get; }
        ActionExecutionStatus Status { get; }
        string StatusMessage { get; }
        string Description { get; }
        IEnumerable<string> Permissions { get; }
        DateTime StartedAt { get; }
        DateTime FinishedAt { get; }
        string ActivityMessage { get; }
        IReadOnlyList<ProcessActivity> ActivityHistory { get; }

        event EventHandler StatusChanged;
        event EventHandler ActivityChanged;

        Task<bool> CanBeCancelledAsync();
        Task<bool> TryCancelAsync();
    }

    public interface IActionWithExecutionStatus<TResult> : IActionWithExecutionStatusBase, IContainCreatedAt
    {
        Task<TResult> ExecuteAsync();
    }

    public interface IActionsWithExuctionStatusManager
    {
        Task RemoveFinishedActionsAsync();
    }

    /// <summary>
    /// TAction is bound to the base interface, so one manager type can serve actions both with and
    /// without results.
    /// </summary>
    public interface IActionsWithExuctionStatusManager<TAction> : IActionsWithExuctionStatusManager
        where TAction : IActionWithExecutionStatusBase
    {
        IEnumerable<TAction> Actions { get; }

        event SingleValueArgsEventHandler<IEnumerable<TAction>> ActionsAvailable;
        event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;
        event SingleValueArgsEventHandler<TAction> ActionStarted;
        event SingleValueArgsEventHandler<TAction> ActionFinished;

        Task<IEnumerable<TAction>> GetAllActionsAsync(CancellationToken cancellation);
    }
}
