/*
 * A filter plugin group driven by a settable search string, whose change event carries both the
 * old and the new value.
 */
using sybelio;

namespace Connecter.Model
{
    public interface IItemsSearchFilterPluginGroup : IItemsFiltersPluginGroup
    {
        string SearchString { get; set; }

        event OldNewValueEventHandler<string> SearchStringChanged;
    }
}
