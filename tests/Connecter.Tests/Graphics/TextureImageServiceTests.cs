using System.Drawing;
using System.Drawing.Imaging;
using Sybelio.OpenGL;
using Xunit;

namespace Connecter.Tests.Graphics
{
    /// <summary>
    /// The colour inversion that turns a height map into a depth map.
    /// </summary>
    public class TextureImageServiceTests
    {
        [Fact]
        public void InvertingColoursKeepsEveryPixelInPlaceAndItsAlpha()
        {
            // A decoded JPEG is 24-bit; width 3 gives padded rows.
            using (var rgb = new Bitmap(3, 2, PixelFormat.Format24bppRgb))
            {
                rgb.SetPixel(0, 0, Color.FromArgb(10, 20, 30));
                rgb.SetPixel(2, 1, Color.FromArgb(200, 100, 0));
                using (var inverted = GLTextureImageService.CreateImageWithInvertPixelColors(rgb))
                {
                    Assert.Equal(Color.FromArgb(245, 235, 225).ToArgb(), inverted.GetPixel(0, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(55, 155, 255).ToArgb(), inverted.GetPixel(2, 1).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), inverted.GetPixel(1, 0).ToArgb());
                }
            }

            // A half transparent pixel keeps its alpha and gets the inverse of its own colour.
            using (var argb = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
            {
                argb.SetPixel(0, 0, Color.FromArgb(128, 200, 100, 50));
                using (var inverted = GLTextureImageService.CreateImageWithInvertPixelColors(argb))
                {
                    Assert.Equal(Color.FromArgb(128, 55, 155, 205).ToArgb(), inverted.GetPixel(0, 0).ToArgb());
                }
            }
        }
    }
}
