/*
 * Collects the per-entry results of adding image previews to items; the sequence reference is
 * stored as given, with no copy or null check.
 */
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public sealed class AddImagePreviewsToItemsAppServiceResult
  {
    public IEnumerable<AddImagePreviewsAppServiceResult> AddImagePreviewsResults { get; private set; }

    public AddImagePreviewsToItemsAppServiceResult(IEnumerable<AddImagePreviewsAppServiceResult> addImagepreviewsResults)
    {
      AddImagePreviewsResults = addImagepreviewsResults;
    }
  }
}
