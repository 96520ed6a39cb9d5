/*
 * One undoable step that carries descriptive info and offers asynchronous undo and redo.
 */
using System.Threading.Tasks;

namespace Connecter
{
	public interface IUndoAction
    {
        UndoActionInfo ActionInfo { get; }

        Task RedoAsync();

        Task UndoAsync();
	}
}
