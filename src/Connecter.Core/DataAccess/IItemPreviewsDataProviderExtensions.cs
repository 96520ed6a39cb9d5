/*
 * Extension methods on a preview data provider that move previews to a new repository path or copy
 * one item's previews onto another, plus two carriers for preview image data. ReplaceDirectoryPath
 * queries the previews of a repository, rewrites each one in place and hands back that same
 * sequence. ClonePreviews has the provider clone every preview of the source, attaches each clone
 * to the destination and returns the clones.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.DataAccess
{
    public static class IItemPreviewsDataProviderExtensions
    {
        public static IEnumerable<PreviewEntity> ReplaceDirectoryPath(this IItemPreviewsDataProvider provider, DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            var previews = provider.FindImagePreviewsFromRepository(repositoryPath);

            // The previews are changed in place, and the caller receives the very objects the
            // provider returned.
            foreach (var preview in previews)
            {
                preview.ReplaceDirectoryPath(repositoryPath, newRepositoryPath);
            }

            return previews;
        }

        public static IEnumerable<PreviewEntity> ClonePreviews(this IItemPreviewsDataProvider provider, ItemEntity source, ItemEntity destination)
        {
            var clonedPreviews = new List<PreviewEntity>();

            foreach (var preview in source.Previews)
            {
                var clonedPreview = provider.ClonePreview(preview);
                // Appending each clone at the end keeps the clones in the same order as the source
                // previews.
                destination.AddPreview(clonedPreview, CustomPreviewInsertPosition.Last);
                // The clones are also collected here, so the caller gets exactly the previews
                // added by this call, not every preview on the destination.
                clonedPreviews.Add(clonedPreview);
            }

            return clonedPreviews;
        }
    }

    public class PreviewData
    {
        public FilePath PreviewPath { get; private set; }

        /// <summary>
        /// This is the only property with a public setter, so it can be filled in after
        /// construction.
        /// </summary>
        public FilePath AlternativeImageFilePath { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public FullSizePreviewStorageData FullSizePreviewStorageData { get; private set; }

        private PreviewData()
        {
            // AlternativeImageFilePath C# default value for filepath
            this.AlternativeImageFilePath = FilePath.Empty;
        }

        /// <summary>
        /// Passes null for the full-size storage data, so such instances carry only the path and
        /// size.
        /// </summary>
        public PreviewData(FilePath previewPath, int width, int height)
            : this(previewPath, width, height, null)
        {
        }

        public PreviewData(FilePath previewPath, int width, int height, FullSizePreviewStorageData data)
            : this()
        {
            this.PreviewPath = previewPath;
            this.Width = width;
            this.Height = height;
            this.FullSizePreviewStorageData = data;
        }
    }

    public class FullSizePreviewStorageData
    {
        public Cryptography.MD5Hash ImageHash { get; private set; }

        public byte[] ImageBytes { get; private set; }

        public FullSizePreviewStorageData(byte[] imageData, Cryptography.MD5Hash imageHash)
        {
            this.ImageHash = imageHash;
            this.ImageBytes = imageData;
        }
    }
}
