/*
 * Adds image previews to items and removes them from one item, from many items, or all at once;
 * only the add call and the remove-all call return result objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IImagePreviewsApplicationService
  {
    Task<AddImagePreviewsToItemsAppServiceResult> AddImagePreviewsAsync( AddImagePreviewsToItemsParams prms );

    Task RemoveImagePreviewsFromItemAsync( RemovePreviewsFromItemParams prms );

    Task RemoveImagePreviewsFromItemsAsync( IEnumerable<RemovePreviewsFromItemParams> prms );

    Task<RemovedItemPreviewsAppServiceResult> RemoveAllImagePreivewsFromItemsAsync( RemoveAllImagePreviewsFromItemsParams prms );
  }
}
