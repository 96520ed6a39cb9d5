/*
 * Carries the inputs of an add-image-previews action as values fixed at construction: the target
 * item, the preview files, the storage mode, the insert position and a hide flag.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
  internal class AddImagePreviewsToItemActionParams
  {
    public BaseItem Item { get; private set; }
    public ImageStorageMode StorageMode { get; private set; }
    public IEnumerable<FilePath> PreviewPaths { get; private set; }
    public CustomPreviewInsertPosition Position { get; private set; }
    public bool HidePreviews { get; private set; }

    public AddImagePreviewsToItemActionParams(IBaseItem item, IEnumerable<FilePath> previewPaths, ImageStorageMode storageMode, CustomPreviewInsertPosition position, bool hidePreviews)
    {
      // The cast throws InvalidCastException for an IBaseItem that is not a BaseItem; a null item
      // stays null.
      Item = (BaseItem) item;
      PreviewPaths = previewPaths;
      StorageMode = storageMode;
      Position = position;
      HidePreviews = hidePreviews;
    }
  }
}
