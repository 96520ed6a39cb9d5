/*
 * Image helpers built on GDI+: one stretches an image to a given size, one makes a greyscale copy
 * through a colour matrix, and one combines both to sample a 16x16 grid of grey levels.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Connecter.Model
{
    public static class ImageExtension
    {
        /// <summary>
        /// Each output red, green and blue becomes 0.3·R + 0.59·G + 0.11·B of the input, with alpha
        /// kept, so the three colour channels end up equal; pure red (255, 0, 0) becomes about 76
        /// in each.
        /// </summary>
        static readonly ColorMatrix ColorMatrix = new ColorMatrix(new[]
            {
                new[] {0.3f, 0.3f, 0.3f, 0, 0},
                new[] {0.59f, 0.59f, 0.59f, 0, 0},
                new[] {0.11f, 0.11f, 0.11f, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {0, 0, 0, 0, 1}
            });

        /// <summary>
        /// Always returns 256 grey levels, regardless of the input's size or aspect ratio. The
        /// greyscale channels are equal, so reading red is enough. The matrix's first index is the
        /// pixel column and the second is the row, because GetPixel(y, x) receives the loop
        /// variables swapped.
        /// </summary>
        public static byte[,] GetGrayScaleValues(this Image img)
        {
            using (var gray = (Bitmap)GetGrayScaleVersion(img.Resize(16, 16)))
            {
                var matrix = new byte[16, 16];

                for (int x = 0; x < 16; ++x)
                {
                    for (int y = 0; y < 16; ++y)
                    {
                        matrix[y, x] = (byte)System.Math.Abs(gray.GetPixel(y, x).R);
                    }
                }

                return matrix;
            }
        }

        public static Image GetGrayScaleVersion(this Image original)
        {
            var newBitmap = new Bitmap(original.Width, original.Height);
            using (var g = Graphics.FromImage(newBitmap))
            {
                var ia = new ImageAttributes();
                ia.SetColorMatrix(ColorMatrix);
                g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, ia);
            }
            return newBitmap;
        }

        /// <summary>
        /// Stretches to exactly newWidth by newHeight without keeping the aspect ratio, drawing
        /// into a new Bitmap that the caller owns.
        /// </summary>
        public static Image Resize(this Image originalImage, int newWidth, int newHeight)
        {
            Image resizedImage = new Bitmap(newWidth, newHeight);

            using (var graphic = Graphics.FromImage(resizedImage))
            {
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphic.DrawImage(originalImage, 0, 0, newWidth, newHeight);
            }

            return resizedImage;
        }
    }
}
