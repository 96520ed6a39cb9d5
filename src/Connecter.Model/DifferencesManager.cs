// Written for the build: the percentage comparison ImageComparer and the DifferenceComparer
// classes call (no part holds it). Both images are reduced to the same small grayscale grid and
// per-channel colour histograms; the grids give the share of differing cells, the histograms the
// Bhattacharyya distance.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model
{
    internal class DifferencesManager
    {
        /// <summary>
        /// Side of the square grayscale grid both images are reduced to.
        /// </summary>
        private const int GridSide = 64;

        private readonly List<IDifferenceComparer> mComparers;

        /// <summary>
        /// Compares the second image as it is and, with compareWithRotation, turned by 90, 180 and
        /// 270 degrees; the comparers run one after another. There is no comparer for flipped
        /// images, so compareWithFlip adds none.
        /// </summary>
        public static async Task<DifferencesManager> CreateAsync(Bitmap firstImage, Bitmap secondImage, bool compareWithRotation, bool compareWithFlip, byte threshold)
        {
            var comparers = new List<IDifferenceComparer> { new DifferenceComparer0(firstImage, secondImage) };
            if (compareWithRotation)
            {
                comparers.Add(new DifferenceComparer90(firstImage, secondImage));
                comparers.Add(new DifferenceComparer180(firstImage, secondImage));
                comparers.Add(new DifferenceComparer270(firstImage, secondImage));
            }

            foreach (var comparer in comparers)
            {
                await comparer.CalculateDifferencesAsync(threshold).ConfigureAwait(false);
            }

            return new DifferencesManager(comparers);
        }

        private DifferencesManager(List<IDifferenceComparer> comparers)
        {
            mComparers = comparers;
        }

        public IEnumerable<DifferenceResult> GetDifferenceResults()
        {
            return mComparers.Select(c => c.DifferenceResult).ToArray();
        }

        /// <summary>
        /// The image scaled to a GridSide x GridSide grid of luma values (0.299 R + 0.587 G + 0.114 B).
        /// </summary>
        public static byte[,] GetResizedGrayScale(Image image)
        {
            var result = new byte[GridSide, GridSide];
            using (var resized = new Bitmap(GridSide, GridSide))
            {
                using (var graphics = Graphics.FromImage(resized))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    graphics.DrawImage(image, 0, 0, GridSide, GridSide);
                }

                for (int y = 0; y < GridSide; y++)
                {
                    for (int x = 0; x < GridSide; x++)
                    {
                        var c = resized.GetPixel(x, y);
                        result[y, x] = (byte)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The red, green and blue histograms (rows 0, 1, 2) of the image, each summing to 1.
        /// </summary>
        public static double[,] GetNormalizedHistogram(Image image)
        {
            var histogram = new double[3, 256];
            using (var bitmap = new Bitmap(image))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        histogram[0, c.R]++;
                        histogram[1, c.G]++;
                        histogram[2, c.B]++;
                    }
                }

                double pixels = bitmap.Width * bitmap.Height;
                if (pixels > 0)
                {
                    for (int channel = 0; channel < 3; channel++)
                    {
                        for (int i = 0; i < 256; i++)
                        {
                            histogram[channel, i] /= pixels;
                        }
                    }
                }
            }

            return histogram;
        }

        /// <summary>
        /// DifferencePercentage: the share of grid cells whose values differ by more than the
        /// threshold. BhattacharyyaPercentage: the Bhattacharyya distance of the histograms (0 for
        /// equal colour distributions, 100 for disjoint ones), averaged over the channels. The
        /// difference image marks the differing cells in red.
        /// </summary>
        public static DifferenceResult CalculateDifferences(byte[,] firstGray, byte[,] secondGray, double[,] firstHistogram, double[,] secondHistogram,
            byte threshold, TransformationType transformationType)
        {
            int height = Math.Min(firstGray.GetLength(0), secondGray.GetLength(0));
            int width = Math.Min(firstGray.GetLength(1), secondGray.GetLength(1));
            var differenceImage = new Bitmap(width, height);
            int differentCells = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (Math.Abs(firstGray[y, x] - secondGray[y, x]) > threshold)
                    {
                        differentCells++;
                        differenceImage.SetPixel(x, y, Color.Red);
                    }
                }
            }

            double coefficient = 0;
            int channels = firstHistogram.GetLength(0);
            for (int channel = 0; channel < channels; channel++)
            {
                for (int i = 0; i < firstHistogram.GetLength(1); i++)
                {
                    coefficient += Math.Sqrt(firstHistogram[channel, i] * secondHistogram[channel, i]);
                }
            }
            coefficient = channels > 0 ? coefficient / channels : 1;

            float differencePercentage = width * height > 0 ? 100f * differentCells / (width * height) : 0f;
            float bhattacharyyaPercentage = (float)(100 * Math.Sqrt(Math.Max(0, 1 - coefficient)));
            return new DifferenceResult(differencePercentage, bhattacharyyaPercentage, differenceImage, transformationType);
        }
    }
}
