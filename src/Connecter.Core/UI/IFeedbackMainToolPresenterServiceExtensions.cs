/*
 * Lets callers pass an item directly; the check uses only the item's Extension, so a null item
 * throws.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public static class IFeedbackMainToolPresenterServiceExtensions
    {
        public static bool CanShow(this IFeedbackMainToolPresenterService service, IBaseItem item)
        {
            return service.CanShow(item.Extension);
        }
    }
}
