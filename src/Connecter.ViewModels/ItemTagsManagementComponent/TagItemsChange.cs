/*
 * Pairs a tag node view model with the collection-change arguments it raised, so OnTagItemsChanged
 * can pass both to TagItemsChanged subscribers as one event payload.
 */
namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    using System.Collections.Specialized;

    class TagItemsChange
    {
        public TagTreeNodeViewModel TagViewModel { get; private set; }

        public NotifyCollectionChangedEventArgs EventArgs { get; private set; }

        public TagItemsChange(TagTreeNodeViewModel tagViewMode, NotifyCollectionChangedEventArgs eventArgs)
        {
            TagViewModel = tagViewMode;
            EventArgs = eventArgs;
        }
    }
}
