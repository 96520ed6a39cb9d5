/*
 * Contracts for UI commands: a base command with an element type and a refresh event, variants
 * that report a status and execute with or without a class-typed context, groups that also supply
 * context-menu commands, checkable commands with flags, and callbacks for progress over items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Connecter.Model
{
    public enum CheckableCommandFlags
    {
        None,
        Subcommand
    }

    public enum CommandAvailability
    {
        Enabled,
        Disabled,
        NotAvailable
    }

    /// <summary>
    /// T is contravariant, so an IActionProgress&lt;object&gt; can be passed where an
    /// IActionProgress&lt;string&gt; is expected.
    /// </summary>
    public interface IActionProgress<in T>
    {
        void OnActionStarted();
        void OnActionStartedOn(T item);
        void OnActionFinishedOn(T item);
        void OnActionFinished();
    }

    public interface ICheckableCommand : ICommonCommand, IOrderable
    {
        CheckableCommandFlags Flags { get; }
    }

    public interface ICommandGroup<TCommandContext> : ICommonCommand, IOrderable
        where TCommandContext : class
    {
        IEnumerable<ICommonCommand<TCommandContext, CommandStatus>> ContextMenuCommands { get; } 
        CommandStatus GetStatus(TCommandContext ctx);
    }

    public interface ICommonCommand : IOrderable
    {
        ElementType CommandType { get; }
        event EventHandler RequiresRefresh;
    }

    public interface ICommonCommand<out TCommandStatus> : ICommonCommand, IOrderable
    {
        TCommandStatus GetStatus();
        void Execute();
    }

    /// <summary>
    /// The context is contravariant and the status covariant, so a command taking object contexts
    /// can stand in for one taking a narrower context.
    /// </summary>
    public interface ICommonCommand<in TCommandContext, out TCommandStatus> : ICommonCommand, IOrderable
        where TCommandContext : class
        where TCommandStatus : class
    {
        TCommandStatus GetStatus(TCommandContext ctx);
        void Execute(TCommandContext ctx);
    }

    public interface IFilePathContainigCommandContext
    {
        IO.FilePath FilePath { get; }
    }

    public enum TaskPriority
    {
        Low,
        High
    }
}
