/*
 * Extension overloads that let a viewer condition judge an item or a file path by reducing each to
 * its file extension and forwarding that to the condition's own extension-based CanShow.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Components.MultiImageViewer
{
    public static class ICanShowImageInMultiImageViewerConditionExtensions
    {
        public static bool CanShow(this ICanShowImageInMultiImageViewerCondition condition, IBaseItem item)
        {
            return condition.CanShow(item.Extension);
        }

        public static bool CanShow(this ICanShowImageInMultiImageViewerCondition condition, FilePath filePath)
        {
            return condition.CanShow(filePath.FileExtension);
        }
    }
}
