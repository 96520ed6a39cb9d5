/*
 * Builds a thumbnail name from the preview's name without extension, e.g. a.png gives a_thumb.jpg.
 */
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    static class ThumbnailNameGenerator
    {
        public static string GetThumbnailFileName(FileName previewFileName)
        {
            return $"{previewFileName.NameWithoutExtension}_thumb.jpg";
        }
    }
}
