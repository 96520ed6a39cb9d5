/*
 * Describes items removed from a category, which is named by its GUID string. It carries both the
 * items' full paths and their item details, and the parameterless constructor leaves all three
 * properties null.
 */
using Newtonsoft.Json;

namespace Connecter
{
    public sealed class ItemsRemovedFromCategoryWorkspaceEvent : IWorkspaceEvent
    {
        public string CategoryGuid { get; set; }

        public string[] ItemFullPaths { get; set; }

        public WorkspaceEventItemInfo[] Items { get; set; }

        public ItemsRemovedFromCategoryWorkspaceEvent()
        { 
        }

        public ItemsRemovedFromCategoryWorkspaceEvent(string categoryGuid, string[] itemFullPaths, WorkspaceEventItemInfo[] items)
        {
            CategoryGuid = categoryGuid;
            ItemFullPaths = itemFullPaths;
            Items = items;
        }
    }
}
