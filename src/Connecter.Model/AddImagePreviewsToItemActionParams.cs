/*
 * Carries the inputs for adding image previews to an item: the item, the preview file paths, how
 * the images are stored, and whether the new previews go before the existing ones.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    internal class AddImagePreviewsToItemActionParams
    {
        public BaseItem Item { get; private set; }

        public ImageStorageMode StorageMode { get; private set; }

        public IEnumerable<FilePath> PreviewPaths { get; private set; }

        public bool InsertBeforeExistingPreviews { get; private set; }

        public AddImagePreviewsToItemActionParams(IBaseItem item, IEnumerable<FilePath> previewPaths, ImageStorageMode storageMode, bool insertBeforeExistingPreviews)

        {
            // The cast throws InvalidCastException if the item passed in is not a BaseItem.
            Item = (BaseItem)item;
            PreviewPaths = previewPaths;
            StorageMode = storageMode;
            InsertBeforeExistingPreviews = insertBeforeExistingPreviews;
        }
    }
}
