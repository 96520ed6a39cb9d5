/*
 * Immutable input for RenameItemCollectionGroupAction: the group to rename and the name to give
 * it, set once in the constructor.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Collections
{
    internal class RenameItemCollectionGroupActionParams
    {
        public ItemsCollectionGroup Group { get; private set; }
        public string NewName { get; private set; }

        public RenameItemCollectionGroupActionParams(ItemsCollectionGroup group, string newName)
        {
            Group = group;
            NewName = newName;
        }
    }
}
