using Connecter.IO;
using System;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Details of a preview image request
    /// </summary>
    public class ItemPreviewDetails
    {
        /// <summary>
        /// Gets the <see cref="ItemPreviewType"/>
        /// </summary>
        public ItemPreviewType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="FilePath"/> of the preview image
        /// </summary>
        public FilePath FilePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the unique identifier for the preview image
        /// </summary>
        /// <remarks>can be <see cref="Guid.Empty"/> for native previews</remarks>
        public Guid Guid
        {
            get;
            private set;
        }

        /// <summary>
        /// Private, so instances come only from the factory methods, which keep Type and Guid
        /// consistent.
        /// </summary>
        private ItemPreviewDetails()
        {

        }

        /// <summary>
        /// Creates a instance for the given Preview
        /// </summary>
        /// <param name="preview">The preview for which the details will be created</param>
        /// <returns>The instance</returns>        
        public static ItemPreviewDetails ForPreview(IItemPreview preview)
        {
            // Custom previews are cast to ICustomImagePreview and native previews to
            // INativeImagePreview; a preview whose interface does not match its Type throws
            // InvalidCastException.
            switch (preview.Type)
            {
                case ItemPreviewType.Custom:
                    return CustomPreview((ICustomImagePreview)preview);
                case ItemPreviewType.Native:
                    return NativePreview((INativeImagePreview)preview);
                default:
                    throw new NotSupportedException("unknown preview type");
            }
        }

        /// <summary>
        /// Creates a instance for the given native image preview
        /// </summary>
        /// <param name="preview">The preview for which the details will be created</param>
        /// <returns>The instance</returns>
        public static ItemPreviewDetails NativePreview(INativeImagePreview preview)
        {
            return NativePreview(preview.FilePath);
        }

        /// <summary>
        /// Creates a instance for the given native image file path
        /// </summary>
        /// <param name="filePath">The file path of the preview for which the details will be created</param>
        /// <returns>The instance</returns>
        public static ItemPreviewDetails NativePreview(FilePath filePath)
        {
            return new ItemPreviewDetails()
            {
                FilePath = filePath,
                Guid = Guid.Empty,
                Type = ItemPreviewType.Native
            };
        }

        /// <summary>
        /// Creates a instance for the given custom preview
        /// </summary>
        /// <param name="preview">The preview for which the details will be created</param>
        /// <returns>The instance</returns>
        public static ItemPreviewDetails CustomPreview(ICustomImagePreview preview)
        {
            return CustomPreview(preview.Guid, preview.FilePath);
        }

        /// <summary>
        /// Creates a instance for the given custom preview information
        /// </summary>
        /// <param name="guid">Guid of the custom preview</param>
        /// <param name="filePath">file path of the custom preview</param>
        /// <returns>The instance</returns>
        public static ItemPreviewDetails CustomPreview(Guid guid, FilePath filePath)
        {
            return new ItemPreviewDetails()
            {
                FilePath = filePath,
                Guid = guid,
                Type = ItemPreviewType.Custom
            };
        }
    }
}
