/*
 * Builds the matching view model for a model command, choosing the class from the interfaces the
 * command implements, and maps whole sequences of commands the same way.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels
{

    public static class CommandViewModelFactory
    {
        public static ICommonCommandViewModel<TCommandContext> Create<TCommandContext>(IDispatcherService dispatcherService, ICommandViewModelsParent<TCommandContext> parent, ICommonCommand cmd) where TCommandContext : class
        {
            // Checks run in order, so a command that is both checkable and a group becomes a
            // checkable view model; anything that is neither is cast to ICommand<TCommandContext>,
            // which throws InvalidCastException if it does not implement it.
            if (cmd is ICheckableCommand<TCommandContext>)
            {
                return new CheckableCommandViewModel<TCommandContext>(dispatcherService, (ICheckableCommand<TCommandContext>)cmd);
            }
            else if (cmd is ICommandGroup<TCommandContext>)
            {
                // Only group view models receive the parent.
                return new CommandGroupViewModel<TCommandContext>(dispatcherService, parent, (ICommandGroup<TCommandContext>)cmd);
            }
            else
            {
                return new CommandViewModel<TCommandContext>(dispatcherService, (ICommand<TCommandContext>)cmd);
            }
        }

        public static CommandViewModel<TCommandContext> Create<TCommandContext>(IDispatcherService dispatcherService, ICommand<TCommandContext> cmd) where TCommandContext : class
        {
            return new CommandViewModel<TCommandContext>(dispatcherService, cmd);
        }

        public static CheckableCommandViewModel<TCommandContext> Create<TCommandContext>(IDispatcherService dispatcherService, ICheckableCommand<TCommandContext> cmd) where TCommandContext : class
        {
            return new CheckableCommandViewModel<TCommandContext>(dispatcherService, cmd);
        }


        public static IEnumerable<ICommonCommandViewModel<TCommandContext>> Create<TCommandContext>(IDispatcherService dispatcherService, ICommandViewModelsParent<TCommandContext> parent, IEnumerable<ICommonCommand> commands) where TCommandContext : class
        {
            // ToArray builds every view model at once, so enumerating the result again returns the
            // same instances instead of creating new ones.
            return commands.Select(c => CommandViewModelFactory.Create(dispatcherService, parent, c)).ToArray();
        }
    }
}
