using System.Collections.Generic;
using System.Linq;

namespace Connecter.UndoRedo
{
    /// <summary>
    /// Undo and redo stacks of steps (each step one or more changes undone and redone together).
    /// Adding a step clears the redo stack; past the maximal depth the oldest step is dropped.
    /// Steps added while a step is being undone or redone (changes raised by the undo itself) are
    /// ignored.
    /// </summary>
    public class UndoHistory
    {
        private readonly int mMaxDepth;
        private readonly LinkedList<IEnumerable<UndoRedoChange>> mUndoSteps = new LinkedList<IEnumerable<UndoRedoChange>>();
        private readonly Stack<IEnumerable<UndoRedoChange>> mRedoSteps = new Stack<IEnumerable<UndoRedoChange>>();
        private bool mIsApplying;

        public UndoHistory(int maxDepth)
        {
            mMaxDepth = maxDepth;
        }

        /// <summary>
        /// The steps that can be undone, oldest first.
        /// </summary>
        public IEnumerable<IEnumerable<UndoRedoChange>> Changes => mUndoSteps.ToArray();

        public bool CanUndo => mUndoSteps.Count > 0;

        public bool CanRedo => mRedoSteps.Count > 0;

        public void Add(IEnumerable<UndoRedoChange> changes)
        {
            if (mIsApplying || changes == null)
            {
                return;
            }

            // A single change is kept as it is, so callers can tell its kind when reading Changes.
            var step = changes as UndoRedoChange ?? (IEnumerable<UndoRedoChange>)changes.ToArray();
            mUndoSteps.AddLast(step);
            mRedoSteps.Clear();

            while (mUndoSteps.Count > mMaxDepth)
            {
                mUndoSteps.RemoveFirst();
            }
        }

        /// <summary>
        /// Undoes the last step (its changes in reverse order); false when there is none.
        /// </summary>
        public bool Undo()
        {
            if (!CanUndo)
            {
                return false;
            }

            var step = mUndoSteps.Last.Value;
            mUndoSteps.RemoveLast();
            Apply(() =>
            {
                foreach (var change in step.Reverse())
                {
                    change.Undo();
                }
            });
            mRedoSteps.Push(step);
            return true;
        }

        /// <summary>
        /// Redoes the step undone last; false when there is none.
        /// </summary>
        public bool Redo()
        {
            if (!CanRedo)
            {
                return false;
            }

            var step = mRedoSteps.Pop();
            Apply(() =>
            {
                foreach (var change in step)
                {
                    change.Redo();
                }
            });
            mUndoSteps.AddLast(step);
            return true;
        }

        private void Apply(System.Action action)
        {
            mIsApplying = true;
            try
            {
                action();
            }
            finally
            {
                mIsApplying = false;
            }
        }
    }
}
