namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines operations on <see cref="PreviewEntity"/> for Geometry.
    /// </summary>
    public interface IItemPreviewsDataProvider : IReadOnlyItemPreviewsDataProvider
    {
        /// <summary>
        /// Creates a new instance of <see cref="PreviewEntity"/> from an existing one.
        /// Modifying the returned instance will not reflect changes in the original one.
        /// </summary>
        PreviewEntity ClonePreview(PreviewEntity preview);

        /// <summary>
        /// Adds a new <code>PreviewEntity</code> to the database.
        /// </summary>
        /// <param name="previewData">The data of a preview that has not yet
        /// been saved to the database.</param>
        /// <returns>An instance of <code>PreviewEntity</code> as it has been stored in the database.</returns>
        PreviewEntity Add(PreviewData previewData, ImageStorageMode storageMode);

        /// <summary>
        /// Batch form of Add; all previews use the same storage mode.
        /// </summary>
        IEnumerable<PreviewEntity> Add(IEnumerable<PreviewData> previews, ImageStorageMode storageMode);

        /// <summary>
        /// Deletes the specified <see cref="PreviewEntity"/> from the database.
        /// </summary>
        /// <param name="preview">An instance of <code>PreviewEntity</code> to be deleted from the database.</param>
        void Delete(PreviewEntity preview);

        /// <summary>
        /// Deletes the specified <see cref="PreviewEntity"/>s from the database.
        /// </summary>
        /// <param name="previews">An enumeration of <code>PreviewEntity</code>s to be deleted from the database.</param>
        void Delete(IEnumerable<PreviewEntity> previews);
    }
}
