/*
 * Fills in option values that were left unset. A Default transparency becomes a transparent
 * background, and absent thumbnail options or a zero side take the side the caller supplies.
 */
namespace Connecter.Model.PreviewsGeneration
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
	internal static class OptionsProcessor
	{
		public const ImageTransparencyOptions DefaultTransparencyOptions = ImageTransparencyOptions.UseTransparentBackgound;

		public static ImageGenerationOptions ProcessForImageReaders(ImageGenerationOptions options)
		{
			// Options whose transparency is not Default are returned as the same instance.
			if (options.TransparencyOptions == ImageTransparencyOptions.Default)
			{
				return options.WithTransparanceOptions(EnsureransparencyOptionsAreNotDefault(options.TransparencyOptions));
			}

			return options;
		}

		public static ThumbnailGenerationOptions EnsureOptionsAreNotNullAndAreValid(ThumbnailGenerationOptions options, int previewThumbBigSide)
		{
			// With no options at all, Performance flags and a transparent background are used with
			// the given side.
			if (options == null)
			{
				return new ThumbnailGenerationOptions(previewThumbBigSide, ThumbnailGenerationFlags.Performance, ImageTransparencyOptions.UseTransparentBackgound);
			}

			// A zero side is replaced by the given one and the flags are kept; options with a
			// nonzero side come back unchanged, transparency included.
			if (options.PreviewThumbBigSide == 0)
			{
				return new ThumbnailGenerationOptions(previewThumbBigSide, options.ThumbnailGenerationFlags, EnsureransparencyOptionsAreNotDefault(options.TransparencyOptions));
			}

			return options;
		}

		private static ImageTransparencyOptions EnsureransparencyOptionsAreNotDefault(ImageTransparencyOptions transparencyOptions)
		{
			return transparencyOptions == ImageTransparencyOptions.Default ? ImageTransparencyOptions.UseTransparentBackgound : transparencyOptions;
		}
	}
}
