/*
 * Plain manifest model for a preview studio: its identity, version, descriptive text, renderer,
 * creation time, and the file names of the studio and its preview image.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System;
    using System.Linq.Expressions;

    using Connecter.IO;
    using Connecter.Model;

    public class PreviewStudioManifest {

        /// <summary>
        /// Copies each manifest property straight from the studio; it records file names only, not
        /// full paths.
        /// </summary>
        public static PreviewStudioManifest FromStudio(IPreviewRenderingStudio studio) {
            var manifest = new PreviewStudioManifest(){
                Author = studio.Author,
                CreatedAt = studio.CreatedAt,
                Description = studio.Description,
                Guid = studio.Guid,
                Name = studio.Name,
                PreviewFileName = studio.PreviewFileName,
                Renderer = studio.Renderer,
                StudioFileName = studio.StudioFileName,
                Version = studio.Version
            };

            return manifest;
        }

        public Guid Guid { get; set; }

        public VersionInfo Version { get; set; }

        public string Name { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public RendererInfo Renderer { get; set; }

        public DateTime CreatedAt { get; set; }

        public FileName StudioFileName { get; set; }

        public FileName PreviewFileName { get; set; }

    }

}
