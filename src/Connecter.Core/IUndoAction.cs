using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// An action that can be undone and redone.
    /// </summary>
    public interface IUndoAction
    {
        /// <summary>
        /// The info describing this action.
        /// </summary>
        UndoActionInfo ActionInfo { get; }

        /// <summary>
        /// Redos the action.
        /// </summary>
        Task RedoAsync();

        /// <summary>
        /// Undos the action.
        /// </summary>
        Task UndoAsync();
    }
}
