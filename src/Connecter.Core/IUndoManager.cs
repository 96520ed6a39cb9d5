using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// This service manages all undo and redo actions taking place throughout the application.
    /// </summary>
    public interface IUndoManager
    {
        /// <summary>
        /// Is there any action to undo?
        /// </summary>
        bool CanUndo { get; }

        /// <summary>
        /// Is there any action to redo?
        /// </summary>
        bool CanRedo { get; }

        /// <summary>
        /// Is there any undo action running right now?
        /// </summary>
        bool HasUndoActionRunning { get; }

        /// <summary>
        /// The action info for the next undo action to be executed.
        /// </summary>
        UndoActionInfo NextUndoActionInfo { get; }

        /// <summary>
        /// The action info for the next redo action to be executed.
        /// </summary>
        UndoActionInfo NextRedoActionInfo { get; }

        /// <summary>
        /// Undos the next action.
        /// </summary>
        Task UndoAsync();

        /// <summary>
        /// Redos the next action.
        /// </summary>
        Task RedoAsync();

        /// <summary>
        /// Undos the next action only if it matches the expected action to undo.
        /// </summary>
        Task UndoIfActionMatchesAsync(UndoActionInfo expectedActionInfo);

        /// <summary>
        /// Redos the next action only if it matches the expected action to redo.
        /// </summary>
        Task RedoIfActionMatchesAsync(UndoActionInfo expectedActionInfo);

        /// <summary>
        /// Registers a new action to hold on top of the stack.
        /// </summary>
        /// <param name="action">The action to push into the stack.</param>
        Task RegisterActionAsync(IUndoAction action);
    }
}
