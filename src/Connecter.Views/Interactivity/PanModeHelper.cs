/*
 * Tracks whether pan mode is on and switches the element's cursor. OnMouseMove counts moves and
 * shows a hand cursor on the sixth one since the last ExitPanMode. ExitPanMode clears the flag and
 * the counter and restores the arrow, so SetElement has to be called before ExitPanMode.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Interactivity
{
    public class PanModeHelper
    {
        private const int MaxMouseMovesCountBeforeCursorChange = 6;

        private FrameworkElement mElement;
        private int mMouseMovesCount;

        public bool IsInPanMode { get; private set; }

        public void SetElement(FrameworkElement element)
        {
            mElement = element;
        }

        public void EnterPanMode()
        {
            IsInPanMode = true;
        }

        public void ExitPanMode()
        {
            IsInPanMode = false;
            mMouseMovesCount = 0;
            mElement.Cursor = Cursors.Arrow;
        }

        public void OnMouseMove()
        {
            ++mMouseMovesCount;
            // The check is for equality, so the hand is set once per counting cycle and later
            // moves leave the cursor alone; moves are counted even outside pan mode, and a null
            // element is skipped.
            if (mMouseMovesCount == MaxMouseMovesCountBeforeCursorChange && mElement is object)
            {
                mElement.Cursor = Cursors.Hand;
            }
        }
    }
}
