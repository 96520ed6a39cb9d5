/*
 * Holds the inputs for a family types thumbnail action: the family file path, service mode,
 * relative pixel size, caching options and cancellation token, all set once through the
 * constructor and read-only from outside afterwards.
 */
namespace Connecter.Components.Integration.Revit
{
    using Connecter.IO;
    using System.Threading;

    internal class GenerateFamilyTypesThumbnailActionParams
    {
        public FilePath FamilyFilePath { get; private set; }

        public ServiceMode ServiceMode { get; private set; }

        public int RelativePixelSize { get; private set; }

        public ServiceCachingOptions CachingOptions { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Copies each argument into its property unchanged, with no checks on nulls or on the
        /// range of relativePixelSize.
        /// </summary>
        public GenerateFamilyTypesThumbnailActionParams(
            FilePath familyFilePath,
            ServiceMode serviceMode,
            int relativePixelSize,
            ServiceCachingOptions cachingOptions,
            CancellationToken cancellation)
        {
            this.FamilyFilePath = familyFilePath;
            this.ServiceMode = serviceMode;
            this.RelativePixelSize = relativePixelSize;
            this.CachingOptions = cachingOptions;
            this.Cancellation = cancellation;
        }
    }
}
