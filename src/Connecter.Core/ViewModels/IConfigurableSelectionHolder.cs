/*
 * Holds marked items under a selection mode, and can unmark them all or mark a range between two
 * items.
 */
using System.Collections.Generic;

namespace Connecter.ViewModels
{
    public interface IConfigurableSelectionHolder
    {
        SelectionHolderSelectionMode SelectionMode { get; }
        IReadOnlyList<IMarkable> MarkedItems { get; }

        void UnmarkAll();
        void MarkRange(IMarkable from, IMarkable to);
    }
}
