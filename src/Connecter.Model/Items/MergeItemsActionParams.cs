/*
 * Holds the source and target items for a merge; both arguments are cast to BaseItem, so another
 * IBaseItem implementation throws InvalidCastException while null passes through.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class MergeItemsActionParams
    {
        #region Public properties

        public BaseItem SourceItem { get; private set; }

        public BaseItem TargetItem { get; private set; }

        #endregion
        
        public MergeItemsActionParams(IBaseItem sourceItem, IBaseItem targetItem)
        {
            SourceItem = (BaseItem)sourceItem;
            TargetItem = (BaseItem) targetItem;
        }        
    }
}
