namespace Connecter.Model
{
    /// <summary>
    /// A command whose status and execution depend on a context of <typeparamref name="TCommandContext"/>.
    /// </summary>
    public interface ICommand<in TCommandContext> : ICommonCommand<TCommandContext, CommandStatus>
        where TCommandContext : class
    {
    }

    /// <summary>
    /// A command with a check mark whose status and execution depend on a context of
    /// <typeparamref name="TCommandContext"/>.
    /// </summary>
    public interface ICheckableCommand<in TCommandContext> : ICheckableCommand, ICommonCommand<TCommandContext, CheckableCommandStatus>
        where TCommandContext : class
    {
    }
}
