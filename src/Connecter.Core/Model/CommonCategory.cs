/*
 * Defines three command availability states and a command contract that reports status for, and
 * executes on, a class-typed context.
 */
namespace Connecter.Model
{
    public enum CommonCommandAvailability
    {
        Enabled,
        Disabled,
        NotAvailable
    }

    public interface ICommonCommand<TCommandContext> where TCommandContext : class
    {
        CommonCommandCommandStatus GetStatus(TCommandContext ctx);
        void Execute(TCommandContext ctx);
    }
}
