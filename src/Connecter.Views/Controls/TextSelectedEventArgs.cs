using System;
using System.Windows.Documents;

namespace Connecter.Controls
{
    /// <summary>
    /// Carries the text range selected in a <see cref="FormattedTextBlock"/>; null when nothing is
    /// selected.
    /// </summary>
    class TextSelectedEventArgs : EventArgs
    {
        public TextRange Range { get; private set; }

        public bool IsRangeNullOrEmpty
        {
            get { return Range == null || Range.IsEmpty; }
        }

        public TextSelectedEventArgs(TextRange range)
        {
            Range = range;
        }
    }
}
