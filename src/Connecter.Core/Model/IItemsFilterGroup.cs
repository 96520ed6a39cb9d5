/*
 * Tests an item against a group and exposes the plugin group behind it.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsFilterGroup
    {
        IItemsFiltersPluginGroup ItemsFiltersPluginGroup { get; }
        bool PassesGroup(IBaseItem item);
    }
}
