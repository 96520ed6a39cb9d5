/*
 * Checks whether any supplied result in the container wraps an item with the given ID.
 */
using System.Linq;

namespace Connecter.Model
{
    public static class IItemsContainerExtensions
    {
        public static bool ContainsItemWithID(this IItemsContainer container, long id)
        {
            return container.Any(r => r.Result.ID == id);
        }
    }
}
