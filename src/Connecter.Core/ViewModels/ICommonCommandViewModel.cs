/*
 * A command entry backed by an ICommonCommand, with an element type and a RequiresRefresh event.
 * The generic form takes a context object and can be refreshed against its current context.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
    public interface ICommonCommandViewModel : ICommandViewModel
    {
        ElementType CommandType { get; }
        ICommonCommand CommonCommand { get; }
        event System.EventHandler RequiresRefresh;
    }

    public interface ICommonCommandViewModel<TCommandContext> : ICommonCommandViewModel where TCommandContext : class
    {
        void SetContext(TCommandContext context);
        void RefreshWithCurrentContext();
    }
}
