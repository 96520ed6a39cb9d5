/*
 * Web-facing form of a studio manifest, holding the packaged manifest's fields plus download,
 * preview and thumbnail URLs on Google Cloud Storage. ForGoogleStorage builds it from a manifest,
 * and ToStudio turns it into a PreviewRenderingStudio model with the same values.
 */
using Connecter.IO;
using Connecter.Model;
using Newtonsoft.Json;
using System;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class PreviewStudioManifestForWebLibrary
    {
        public Guid Guid { get; set; }

        public VersionInfo Version { get; set; }

        public string Name { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public RendererInfo Renderer { get; set; }

        public DateTime CreatedAt { get; set; }

        public FileName StudioFileName { get; set; }

        public FileName PreviewFileName { get; set; }

        /// <summary>
        /// Names &lt;guid&gt;.zip inside the guid folder, which mirrors the name and folder layout
        /// that PackageStudioAction produces.
        /// </summary>
        public string DownloadUrl { get; set; }

        public string PreviewUrl { get; set; }

        public string PreviewThumbnailUrl { get; set; }

        /// <summary>
        /// All URLs share a package URL built from the storage host, the bucket, the Studios folder
        /// and the guid, ending in a slash. The download URL appends &lt;guid&gt;.zip and the
        /// preview URL appends the preview file name. The thumbnail URL appends the name
        /// ThumbnailNameGenerator derives from that file name, which is the name
        /// PackageStudioAction saves the thumbnail under.
        /// </summary>
        public static PreviewStudioManifestForWebLibrary ForGoogleStorage(PreviewStudioManifest studioManifest)
        {
            const string storageHost = "https://storage.googleapis.com/";
            const string bucketName = "connecter_studio_storage/";
            const string baseFolder = "Studios/";
            var packageUrl = string.Format("{0}{1}{2}{3}/", 
                storageHost, 
                bucketName,
                baseFolder, 
                studioManifest.Guid);
            var thumbnailName = ThumbnailNameGenerator.GetThumbnailFileName(
                studioManifest.PreviewFileName);
            return new PreviewStudioManifestForWebLibrary
            {
                Guid = studioManifest.Guid,
                Version = studioManifest.Version,
                Name = studioManifest.Name,
                Author = studioManifest.Author,
                Description = studioManifest.Description,
                CreatedAt = studioManifest.CreatedAt,
                PreviewFileName = studioManifest.PreviewFileName,
                Renderer = studioManifest.Renderer,
                StudioFileName = studioManifest.StudioFileName,
                DownloadUrl = string.Format("{0}{1}.zip", packageUrl, studioManifest.Guid),
                PreviewUrl = string.Format("{0}{1}", packageUrl, studioManifest.PreviewFileName),
                PreviewThumbnailUrl = string.Format("{0}{1}", packageUrl, thumbnailName),
            };
        }

        /// <summary>
        /// Copies every field one to one, and no value is recomputed.
        /// </summary>
        public PreviewRenderingStudio ToStudio()
        {
            return new PreviewRenderingStudio
            {
                Guid = this.Guid,
                Version = this.Version,
                Name = this.Name,
                Author = this.Author,
                Description = this.Description,
                Renderer = this.Renderer,
                CreatedAt = this.CreatedAt,
                StudioFileName = this.StudioFileName,
                PreviewFileName = this.PreviewFileName,
                DownloadUrl = this.DownloadUrl,
                PreviewUrl = this.PreviewUrl,
                PreviewThumbnailUrl = this.PreviewThumbnailUrl
            };
        }
    }
}
