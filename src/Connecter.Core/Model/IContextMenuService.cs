/*
 * Declares two generic registries of context menu commands, each with paired sync and async calls
 * to register and unregister. The three-parameter form repeats that set for each of its type
 * parameters.
 */
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IContextMenuService<TCommand>
    {
        void RegisterCommand(TCommand command);
        void UnregisterCommand(TCommand command);

        Task RegisterCommandAsync(TCommand command);
        Task UnregisterCommandAsync(TCommand command);
    }

    /// <summary>
    /// ICheckableCommand is a type parameter here. If two type arguments are the same type, calls
    /// to the matching overloads become ambiguous and will not compile.
    /// </summary>
    public interface IContextMenuService<TCommand, ICheckableCommand, TCommandGroup>
    {
        void RegisterCommand(TCommand command);
        void UnregisterCommand(TCommand command);

        Task RegisterCommandAsync(TCommand command);
        Task UnregisterCommandAsync(TCommand command);

        void RegisterCommand(ICheckableCommand command);
        void UnregisterCommand(ICheckableCommand command);

        Task RegisterCommandAsync(ICheckableCommand command);
        Task UnregisterCommandAsync(ICheckableCommand command);

        void RegisterCommand(TCommandGroup command);
        void UnregisterCommand(TCommandGroup command);

        Task RegisterCommandAsync(TCommandGroup command);
        Task UnregisterCommandAsync(TCommandGroup command);
    }
}
