/*
 * Lists the previews that a removal took away from an item.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
  public sealed class RemovedItemPreviewsAppServiceResult
  {
    public IEnumerable<IImagePreview> RemovedPreviews { get; private set; }

    public RemovedItemPreviewsAppServiceResult(IEnumerable<IImagePreview> removedPreviews)
    {
      this.RemovedPreviews = removedPreviews;
    }

    /// <summary>
    /// Shared instance with an empty sequence, for returning a result when no previews were
    /// removed.
    /// </summary>
    public static readonly RemovedItemPreviewsAppServiceResult Empty = new RemovedItemPreviewsAppServiceResult(Enumerable.Empty<IImagePreview>());
  }
}
