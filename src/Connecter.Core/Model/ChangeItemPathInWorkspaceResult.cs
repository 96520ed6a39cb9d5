/*
 * Returns an item whose path was changed in the workspace, together with the item attributes
 * updated by that change.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
        public class ChangeItemPathInWorkspaceResult
        {
                public ItemEntity ItemEntity { get; private set; }
                public IEnumerable<ItemAttribute> UpdatedAttributes { get; private set; }

                public ChangeItemPathInWorkspaceResult(ItemEntity itemEntity, IEnumerable<ItemAttribute> updatedAttributes)
                {
                        ItemEntity         = itemEntity;
                        UpdatedAttributes = updatedAttributes;
                }
        }
}
