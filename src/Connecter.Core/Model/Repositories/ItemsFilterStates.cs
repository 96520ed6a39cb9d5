/*
 * Saved filter states for a repository's items, with a flag for whether they also apply to
 * children. Empty is one shared instance whose flag is false and whose States is an empty
 * sequence, not null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Repositories
{
    public class ItemsFilterStates
    {
        public static readonly ItemsFilterStates Empty = new ItemsFilterStates(applyOnChildren: false, states: Enumerable.Empty<ItemsFilterState>());

        public ItemsFilterStates(bool applyOnChildren, IEnumerable<ItemsFilterState> states)
        {
            this.ApplyOnChildren = applyOnChildren;
            this.States = states;
        }

        public bool ApplyOnChildren { get; private set; }

        public IEnumerable<ItemsFilterState> States { get; private set; }        
    }
}
