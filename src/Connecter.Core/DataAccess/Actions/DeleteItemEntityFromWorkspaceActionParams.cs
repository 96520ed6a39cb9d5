/*
 * Input naming the loaded item entity that the entity deletion action removes.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess.Actions
{
    internal class DeleteItemEntityFromWorkspaceActionParams 
    {
        public ItemEntity ItemEntity { get; private set; }

        public DeleteItemEntityFromWorkspaceActionParams(ItemEntity itemEntity)
        {
            ItemEntity = itemEntity;
        }
    }
}
