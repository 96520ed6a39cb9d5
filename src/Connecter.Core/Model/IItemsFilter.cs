/*
 * A single predicate that decides whether an item passes.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsFilter
    {
        bool PassesFilter(IBaseItem item);
    }
}
