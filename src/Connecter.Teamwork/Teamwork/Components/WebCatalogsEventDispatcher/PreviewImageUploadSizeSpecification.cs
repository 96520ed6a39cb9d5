/*
 * Tests whether a bitmap fits within a square pixel bound, with a shared default bound of 1200.
 */
using System.Windows.Media.Imaging;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class PreviewImageUploadSizeSpecification
	{
		public int MaxSize { get; private set; }

		public PreviewImageUploadSizeSpecification(int maxSize)
		{
			MaxSize = maxSize;
		}

		public bool IsSatisfiedBy(BitmapSource image)
		{
			// The bound is inclusive: with the default, a 1200x900 image passes and a 1201x10
			// image fails.
			return image.PixelWidth <= MaxSize && image.PixelHeight <= MaxSize;
		}

		public static PreviewImageUploadSizeSpecification Default = new PreviewImageUploadSizeSpecification(1200);
	}
}
