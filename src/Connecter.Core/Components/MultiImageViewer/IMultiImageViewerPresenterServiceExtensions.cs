/*
 * Convenience extensions over the multi-image viewer presenter service. The CanShow overloads
 * reduce an item or a path to its extension, the Show overloads turn a list of items or file paths
 * into one multiple-files content source, and CanShowImagesCount checks a count against the
 * service's own limits.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.MultiImageViewer
{
    public static class IMultiImageViewerPresenterServiceExtensions
    {
        public static bool CanShowImagesCount(this IMultiImageViewerPresenterService service, int count)
        {
            return count.IsBetween(service.MinImagesCount, service.MaxImagesCount);
        }

        public static bool CanShow(this IMultiImageViewerPresenterService service, IBaseItem item)
        {
            return service.CanShow(item.Extension);
        }

        public static bool CanShow(this IMultiImageViewerPresenterService service, FilePath filePath)
        {
            return service.CanShow(filePath.FileExtension);
        }

        /// <summary>
        /// The service's OpenMultiImageViewerResult is returned unchanged, and no count check is
        /// made here, so callers that care about the limits call CanShowImagesCount first.
        /// </summary>
        public static OpenMultiImageViewerResult Show(this IMultiImageViewerPresenterService service, IEnumerable<IBaseItem> items)
        {
            return service.Show(items.ToMultipleFilesContentSource());
        }

        public static OpenMultiImageViewerResult Show(this IMultiImageViewerPresenterService service, IEnumerable<FilePath> itemFilePaths)
        {
            return service.Show(itemFilePaths.ToMultipleFilesContentSource());
        }
    }
}
