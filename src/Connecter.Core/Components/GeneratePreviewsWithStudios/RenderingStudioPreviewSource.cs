/*
 * Describes where a studio-rendered preview lives, as either a URL pair or a file-path pair, with
 * Type marking which pair is set. The private constructor means instances come only from the two
 * factories, and the private setters keep the values fixed after creation.
 */
using System;
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    public class RenderingStudioPreviewSource
    {        
        /// <summary>
        /// Sets only the two URL properties and leaves both file paths unset.
        /// </summary>
        public static RenderingStudioPreviewSource ForUrl(string fullSizeUrl, string thumbnailUrl)
        {
            return new RenderingStudioPreviewSource(RenderingStudioPreviewSourceType.Url) { FullSizelUrl = fullSizeUrl, ThumbnailUrl = thumbnailUrl };
        }

        /// <summary>
        /// Sets only the two file paths and leaves both URLs unset.
        /// </summary>
        public static RenderingStudioPreviewSource ForFilePath(FilePath fullSizeFileName, FilePath thumbnailFilePath)
        {
            return new RenderingStudioPreviewSource(RenderingStudioPreviewSourceType.FilePath) { FullSizeFilePath = fullSizeFileName, ThumbnailFilePath = thumbnailFilePath };
        }
                       
        /// <summary>
        /// Check this before reading the properties, because only the pair matching Type is filled
        /// in.
        /// </summary>
        public RenderingStudioPreviewSourceType Type { get; private set; }
        public FilePath FullSizeFilePath { get; private set; }
        public FilePath ThumbnailFilePath { get; private set; }
        public string FullSizelUrl { get; private set; }
        public string ThumbnailUrl { get; private set; }

        private RenderingStudioPreviewSource(RenderingStudioPreviewSourceType type)
        {
            Type = type;            
        }
    }
}
