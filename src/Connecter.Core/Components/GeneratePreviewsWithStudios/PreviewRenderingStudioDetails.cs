/*
 * Editable description of a preview rendering studio, shown through dynamic attribute descriptors
 * whose numbers set the display order from Name (1) to Renderer (6). It can be built with defaults
 * from a studio file or copied from an existing studio. It can then be turned into
 * PackagePreviewRenderingStudioDetails for packaging, with either a fresh GUID or a supplied one.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System;
    using System.Linq.Expressions;

    using Connecter.IO;
    using Connecter.Model;

    public class PreviewRenderingStudioDetails {

        /// <summary>
        /// StudioFilePath and Name are filled only for a non-empty path; PreviewFilePath stays null
        /// in every case, and the other defaults match those of the package details.
        /// </summary>
        public static PreviewRenderingStudioDetails WithDefaults(FilePath filePath) {
            var details = new PreviewRenderingStudioDetails();

            if(filePath.IsNotNullOrEmpty()) {
                details.StudioFilePath = filePath;
                details.Name = filePath.FileName.NameWithoutExtension;
            }

            details.Author = string.Empty;
            details.Description = string.Empty;
            details.Renderer = Renderers.VRay;

            return details;
        }

        /// <summary>
        /// The preview path is taken from the full-size file of the studio's preview source.
        /// </summary>
        public static PreviewRenderingStudioDetails ForStudio(IPreviewRenderingStudio studio) {
            return new PreviewRenderingStudioDetails(){
                Author = studio.Author,
                Description = studio.Description,
                Name = studio.Name,
                PreviewFilePath = studio.PreviewSource.FullSizeFilePath,
                Renderer = studio.Renderer,
                StudioFilePath = studio.StudioFilePath
            };
        }

        [DynamicAttributeDescriptor("Name", 1d, controlType: DynamicAttributeControlType.TextBox)]
        public string Name { get; set; }

        [DynamicAttributeDescriptor("Studio file", 2d)]
        public FilePath StudioFilePath { get; set; }

        [DynamicAttributeDescriptor("Preview image", 3d)]
        public FilePath PreviewFilePath { get; set; }

        [DynamicAttributeDescriptor("Description", 4d, controlType: DynamicAttributeControlType.TextArea)]
        public string Description { get; set; }

        [DynamicAttributeDescriptor("Author", 5d, controlType: DynamicAttributeControlType.TextBox)]
        public string Author { get; set; }

        [DynamicAttributeDescriptor("Renderer", 6d)]
        public RendererInfo Renderer { get; set; }

        /// <summary>
        /// Uses the parameterless target constructor, so each call produces a newly generated GUID.
        /// </summary>
        public PackagePreviewRenderingStudioDetails ToPackagePreviewRenderingStudioDetails() {
            return new PackagePreviewRenderingStudioDetails(){
                Name = this.Name,
                Author = this.Author,
                Description = this.Description,
                Renderer = this.Renderer,
                PreviewFilePath = this.PreviewFilePath,
                StudioFilePath = this.StudioFilePath
            };
        }

        /// <summary>
        /// Keeps the caller's GUID instead of generating one, so the package details stay tied to a
        /// known identity.
        /// </summary>
        public PackagePreviewRenderingStudioDetails ToPackagePreviewRenderingStudioDetails(Guid guid) {
            return new PackagePreviewRenderingStudioDetails(guid) {
                Name = this.Name,
                Author = this.Author,
                Description = this.Description,
                Renderer = this.Renderer,
                PreviewFilePath = this.PreviewFilePath,
                StudioFilePath = this.StudioFilePath
            };
        }

    }

}
