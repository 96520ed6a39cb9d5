/*
 * Carries one scroll offset change as horizontal and vertical amounts, set once at construction.
 * The auto scroller's OffsetChanged event hands it to the selector's ScrollArea.
 */
using System;

namespace Connecter.Interactivity.ListBoxRubberBandMultiSelect
{
    internal sealed class OffsetChangedEventArgs : EventArgs
    {
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public OffsetChangedEventArgs(double horizontalChange, double verticalChange)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
        }
    }
}
