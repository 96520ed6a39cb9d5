/*
 * Compares two bitmaps by their brightness distributions. Each image becomes a 256-bin histogram
 * of per-pixel channel averages, each bin is scaled to a percentage of that image's pixel count,
 * and the result is the sum of the absolute bin differences. The constructor only stores the
 * bitmaps. The work runs on a thread-pool task started by CalculateDifferenceHistogramsAsync,
 * which sets DifferenceHistogramsResult when it finishes.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Connecter.Model
{
    internal class DifferenceHistogramsComparerAverageChannels : IDifferenceHistogramsComparer
    {
        #region Fields
        Bitmap mFirstImage;
        Bitmap mSecondImage;
        double[] mFirstNormalizedHistogram;
        double[] mSecondNormalizedHistogram;
        #endregion

        #region Properties
        /// <summary>
        /// Stays null until the task from CalculateDifferenceHistogramsAsync has completed.
        /// </summary>
        public DifferenceHistogramsResult DifferenceHistogramsResult { get; set; }
        #endregion

        #region Constructor
        public DifferenceHistogramsComparerAverageChannels(Bitmap firstImage, Bitmap secondImage)
        {
            mFirstImage = firstImage;
            mSecondImage = secondImage;
        }
        #endregion

        #region Public methods    
        public Task CalculateDifferenceHistogramsAsync()
        {
            return Task.Run(() =>
            {
                mFirstNormalizedHistogram = CreateNormalizedHistogram(mFirstImage);
                mSecondNormalizedHistogram = CreateNormalizedHistogram(mSecondImage);

                // Each normalized histogram sums to 100, so the total ranges from 0 for identical
                // distributions to 200 for disjoint ones; an all-black image against an all-white
                // one gives 100 from bin 0 plus 100 from bin 255.
                var differencePercent = 0f;
                for (int i = 0; i < 256; ++i)
                {
                    differencePercent += (float)Math.Abs(mFirstNormalizedHistogram[i] - mSecondNormalizedHistogram[i]);
                }
                
                DifferenceHistogramsResult = new DifferenceHistogramsResult(differencePercent);
            });
        }
        #endregion

        #region Private methods
        private double[] CreateNormalizedHistogram(Bitmap bmp)
        {
            int pixCount = bmp.Width * bmp.Height;
            var histogram = GetHistogram(bmp);
            return NormalizeHistogram(histogram, pixCount);
        }
        private int[] GetHistogram(Bitmap bmp)
        {
            int[] histogram = new int[256];

            for (int i = 0; i < histogram.Length - 1; i++)
                histogram[i] = 0;

            for (int i = 0; i < bmp.Height; i++)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    var pix = bmp.GetPixel(j, i);
                    // Integer division keeps the value in 0..255, so it always indexes a valid
                    // bin; for example (255, 0, 0) gives 85.
                    var greyScaleValue = (pix.R + pix.G + pix.B) / 3;

                    histogram[greyScaleValue]++;
                }
            }

            return histogram;
        }

        private double[] NormalizeHistogram(int[] histogram, int bmpPixelsCount)
        {
            var normalizedHistogram = new double[256];

            for (int i = 0; i < 256; i++)
            {
                // Expresses the bin as a percentage of all pixels so images of different sizes
                // become comparable; 50 pixels in a bin of a 200-pixel image give 25.0.
                var normalizedValue = histogram[i] * 100.0 / bmpPixelsCount;
                normalizedHistogram[i] = normalizedValue;
            }

            return normalizedHistogram;
        } 
        #endregion
    }
}
