/*
 * Exposes selected items, none of them null, and selects the items between two non-null endpoints,
 * returning a bool.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface ISupportSelectionInRange
    {
        [NotNull, ItemNotNull]
        IEnumerable<object> SelectedItems { get; }
        bool SelectInRange([NotNull] object from, [NotNull] object to);
    }
}
