/*
 * Holds the descriptive data for a studio being packaged, keyed by a GUID that is stored as a
 * string and parsed back whenever it is read.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System;
    using System.Linq.Expressions;

    using Connecter;
    using Connecter.IO;
    using Connecter.Model;

    public class PackagePreviewRenderingStudioDetails {

        /// <summary>
        /// Name is set from the file name without its extension only when fileName is not null or
        /// empty, otherwise it stays null; Author and Description become empty strings and the
        /// renderer defaults to VRay.
        /// </summary>
        public static PackagePreviewRenderingStudioDetails WithDefaults(FileName fileName) {
            var details = new PackagePreviewRenderingStudioDetails();

            if(fileName.IsNotNullOrEmpty()) {
                details.Name = fileName.NameWithoutExtension;
            }

            details.Author = string.Empty;
            details.Description = string.Empty;
            details.Renderer = Renderers.VRay;

            return details;
        }

        public string mGuid { get; set; }

        /// <summary>
        /// StringUtil.ToGuid converts mGuid on every read, so any change to mGuid shows up at once.
        /// </summary>
        public Guid Guid {
            get => StringUtil.ToGuid(this.mGuid);
        }

        public string Name { get; set; }

        public FilePath StudioFilePath { get; set; }

        public FilePath PreviewFilePath { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        public RendererInfo Renderer { get; set; }

        /// <summary>
        /// Each new instance gets a freshly generated, untrimmed GUID string.
        /// </summary>
        public PackagePreviewRenderingStudioDetails() {
            this.mGuid = GuidGenerator.NewStringGuid(isTrimmed: false);
        }

        public PackagePreviewRenderingStudioDetails(Guid guid) {
            this.mGuid = guid.ToString();
        }

    }

}
