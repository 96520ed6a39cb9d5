/*
 * Read contract for preview entities: existence checks by preview ID or item ID, lookup by Guid,
 * an item's main image preview, and image previews filtered by item, file path or repository
 * directory.
 */
namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    public interface IReadOnlyItemPreviewsDataProvider : IReadOnlyDataProvider
    {
        bool ExistsWithID(long id);

        bool HasPreviewsForItem(long itemID);

        IEnumerable<PreviewEntity> GetAll();

        PreviewEntity GetByGuid(Guid guid);

        PreviewEntity FindMainImagePreview(long itemID);

        IEnumerable<PreviewEntity> FindImagePreviews(long itemID);

        IEnumerable<PreviewEntity> FindImagePreviewsWithPath(Connecter.IO.FilePath filePath);

        IEnumerable<PreviewEntity> FindImagePreviewsFromRepository(Connecter.IO.DirectoryPath repositoryPath);
    }
}
