/*
 * Plain data holder for an image's width, height, horizontal and vertical resolution, bits per
 * pixel and keyword list, with no validation.
 */
using System.Collections.Generic;

namespace Connecter.Model
{
    public class ImageInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public float HorizontalResolution { get; set; }

        public float VerticalResolution { get; set; }

        public int BitsPerPixel { get; set; }

        public IReadOnlyList<string> Keywords { get; set; }
    }
}
