/*
 * Carries the inputs for removing custom image previews from an item: the item itself and the
 * previews to delete.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    internal class DeleteImagePreviewsFromItemActionPrams
    {
        public BaseItem Item { get; private set; }

        public IEnumerable<CustomImagePreview> Previews { get; private set; }

        public DeleteImagePreviewsFromItemActionPrams(IBaseItem item, IEnumerable<CustomImagePreview> previews)
        {
            // The cast throws InvalidCastException if the item passed in is not a BaseItem.
            Item = (BaseItem)item;
            Previews = previews;
        }
    }
}
