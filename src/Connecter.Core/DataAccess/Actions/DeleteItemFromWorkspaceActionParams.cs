/*
 * Input carrying the business item whose workspace records the item deletion action removes.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess.Actions
{
    internal class DeleteItemFromWorkspaceActionParams
    {
        public IBaseItem Item { get; private set; }

        public DeleteItemFromWorkspaceActionParams(IBaseItem item)
        {
            Item = item;
        }
    }
}
