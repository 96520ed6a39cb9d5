/*
 * Carries the item and its new description; the item is cast to BaseItem, and the description is
 * stored exactly as given, including null or empty.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    internal class SetItemDescriptionActionParams
    {
        #region Public properties

        public BaseItem Item { get; private set; }

        public string Description { get; private set; }

        #endregion

        public SetItemDescriptionActionParams(IBaseItem item, string description)
        {
            Item = (BaseItem)item;
            Description = description;
        }
    }
}
