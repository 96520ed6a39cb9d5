using System.Collections;
using System.Collections.Generic;

namespace Connecter.UndoRedo
{
    /// <summary>
    /// One change that can be undone and redone. A change is also a step of one change, so it can
    /// be added to an <see cref="UndoHistory"/> on its own or together with others.
    /// </summary>
    public abstract class UndoRedoChange : IEnumerable<UndoRedoChange>
    {
        public abstract void Undo();

        public abstract void Redo();

        public IEnumerator<UndoRedoChange> GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
