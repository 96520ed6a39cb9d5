/*
 * Bundles the items, image file paths and insert position for adding image previews to items. The
 * single-item constructor wraps its item in a one-element array and delegates, so Items is always
 * a sequence.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
  public sealed class AddImagePreviewsToItemsParams
  {
    /// <summary>
    /// Uses each supply result's Result as the item and materializes them with ToArray, so
    /// enumerating Items later does not rerun the projection over results.
    /// </summary>
    public static AddImagePreviewsToItemsParams FromSupplyResults(IEnumerable<ItemSupplyResult> results, IEnumerable<FilePath> imagePaths, CustomPreviewInsertPosition position)
    {
      return new AddImagePreviewsToItemsParams(results.Select(r => r.Result).ToArray(), imagePaths, position);
    }

    public IEnumerable<IBaseItem> Items { get; private set; }

    public IEnumerable<FilePath> ImagePaths { get; private set; }

    public CustomPreviewInsertPosition Position { get; private set; }

    public AddImagePreviewsToItemsParams(IBaseItem item, IEnumerable<FilePath> imagePaths, CustomPreviewInsertPosition position)
      : this(new IBaseItem[] { item }, imagePaths, position)
    { }

    public AddImagePreviewsToItemsParams(IEnumerable<IBaseItem> items, IEnumerable<FilePath> imagePaths, CustomPreviewInsertPosition position)
    {
      this.Items = items;
      this.ImagePaths = imagePaths;
      this.Position = position;
    }
  }
}
