/*
 * Describes items added to a category, which is named by its GUID string. It carries item details
 * plus category removals recorded as CategoryItemsChange entries, each pairing a category GUID
 * with the affected item GUIDs. Both constructors still fill ItemFullPaths.
 */
using System;
using Newtonsoft.Json;

namespace Connecter
{
    public sealed class ItemsAddedToCategoryWorkspaceEvent : IWorkspaceEvent
    {		
        public string CategoryGuid { get; set; }

        /// <summary>
        /// Do not use. Will be removed soon
        /// </summary>
        [Obsolete("Do not use. Will be removed soon")]
        public string[] ItemFullPaths { get; set; }

        public WorkspaceEventItemInfo[] Items { get; set; }

        public CategoryItemsChange[] ItemsRemovedFromCategoryChanges { get; set; }

        public ItemsAddedToCategoryWorkspaceEvent()
        {   
        }

        /// <summary>
        /// Forwards an empty change array, so ItemsRemovedFromCategoryChanges is empty rather than
        /// null; only the parameterless constructor leaves it null.
        /// </summary>
        public ItemsAddedToCategoryWorkspaceEvent(string categoryGuid, string[] itemFullPaths, WorkspaceEventItemInfo[] items)
			: this(categoryGuid, itemFullPaths, items, new CategoryItemsChange[0])
		{
		}

        public ItemsAddedToCategoryWorkspaceEvent(string categoryGuid, string[] itemFullPaths,
            WorkspaceEventItemInfo[] items, CategoryItemsChange[] itemsRemovedFromCategoryChanges)
        {
            CategoryGuid = categoryGuid;
            ItemFullPaths = itemFullPaths;
            Items = items;
            ItemsRemovedFromCategoryChanges = itemsRemovedFromCategoryChanges;
        }
	}

    /// <summary>
    /// Both properties stay null after the parameterless constructor until they are set.
    /// </summary>
    public sealed class CategoryItemsChange
    {
        public string CategoryGuid { get; set; }

        public string[] ItemGuids { get; set; }

        public CategoryItemsChange()
        {
        }

        public CategoryItemsChange(string categoryGuid, string[] itemGuids)
        {
            CategoryGuid = categoryGuid;
            ItemGuids = itemGuids;
        }
    }
}
