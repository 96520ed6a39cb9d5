/*
 * Bundles a thumbnail's big-side size, generation flags and transparency options, all fixed at
 * construction. The factories fill in what they don't take with the Quality flag and Default
 * transparency.
 */
namespace Connecter.Model
{
    public class ThumbnailGenerationOptions
    {
        public ThumbnailGenerationOptions(int previewThumbBigSide, ThumbnailGenerationFlags flags, ImageTransparencyOptions transparencyOptions)
        {
            this.TransparencyOptions = transparencyOptions;
            PreviewThumbBigSide = previewThumbBigSide;
            ThumbnailGenerationFlags = flags;
        }

        public static ThumbnailGenerationOptions WithQuality(int previewThumbBigSide)
        {
            return new ThumbnailGenerationOptions(previewThumbBigSide, ThumbnailGenerationFlags.Quality, ImageTransparencyOptions.Default);
        }

        /// <summary>
        /// Leaves PreviewThumbBigSide at 0, as WithTransparencyOptions does; only WithQuality and
        /// the constructor take the size from an argument.
        /// </summary>
        public static ThumbnailGenerationOptions WithFlagsOnly(ThumbnailGenerationFlags flags)
        {
            return new ThumbnailGenerationOptions(0, flags, ImageTransparencyOptions.Default);
        }

        public static ThumbnailGenerationOptions WithTransparencyOptions(ImageTransparencyOptions options)
        {
            // Uses the Quality flag even though no size is given.
            return new ThumbnailGenerationOptions(0, ThumbnailGenerationFlags.Quality, options);
        }

        public int PreviewThumbBigSide { get; private set; }
        public ImageTransparencyOptions TransparencyOptions { get; private set; }
        public ThumbnailGenerationFlags ThumbnailGenerationFlags { get; private set; }
    }
}
