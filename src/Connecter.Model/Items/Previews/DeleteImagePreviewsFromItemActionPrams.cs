/*
 * Holds the target item and the custom previews a delete-previews action removes; the item is cast
 * to BaseItem, which throws for any other IBaseItem.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
  internal class DeleteImagePreviewsFromItemActionPrams
  {
    public BaseItem Item { get; private set; }
    public IEnumerable<CustomImagePreview> Previews { get; private set; }

    public DeleteImagePreviewsFromItemActionPrams(IBaseItem item, IEnumerable<CustomImagePreview> previews)
    {
      Item = (BaseItem) item;
      Previews = previews;
    }
  }
}
