/*
 * Undo and redo coordinator. Actions are registered asynchronously, and CanUndo, CanRedo and the
 * next action infos describe what runs next. The IfActionMatches variants take an expected
 * UndoActionInfo.
 */
using System.Threading.Tasks;

namespace Connecter
{
	public interface IUndoManager
    {
        bool CanUndo { get; }

        bool CanRedo { get; }

        bool HasUndoActionRunning { get; }

        UndoActionInfo NextUndoActionInfo { get; }

        UndoActionInfo NextRedoActionInfo { get; }

        Task UndoAsync();

        Task RedoAsync();

        Task UndoIfActionMatchesAsync(UndoActionInfo expectedActionInfo);

        Task RedoIfActionMatchesAsync(UndoActionInfo expectedActionInfo);

        Task RegisterActionAsync(IUndoAction action);
	}
}
