/*
 * Scores how different two images' brightness distributions are, on a background thread.
 * CalculateDifferenceHistogramsAsync turns each image into a 256-bin brightness histogram and
 * converts the bin counts to percentages of that image's pixel count. It then counts the bins
 * whose shares differ and stores a 0 to 100 score in DifferenceHistogramsResult. Read the property
 * only after awaiting the returned task.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// Like the average comparer, but brightness uses 0.3/0.59/0.11 channel weights, and the score
    /// counts histogram bins rather than summing differences.
    /// </summary>
    internal class DifferenceHistogramsComparerWeightedChanels : IDifferenceHistogramsComparer
    {
        #region Fields
        Bitmap mFirstImage;
        Bitmap mSecondImage;
        /// <summary>
        /// Percentage of pixels per brightness bin, so each array sums to about 100 regardless of
        /// image size.
        /// </summary>
        double[] mFirstNormalizedHistogram;
        double[] mSecondNormalizedHistogram;
        #endregion

        #region Properties
        /// <summary>
        /// Stays unset until the task from CalculateDifferenceHistogramsAsync completes; each run
        /// replaces it with a new result.
        /// </summary>
        public DifferenceHistogramsResult DifferenceHistogramsResult { get; set; }
        #endregion

        #region Constructor
        public DifferenceHistogramsComparerWeightedChanels(Bitmap firstImage, Bitmap secondImage)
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
                // Both histograms are built inside the same task, so the second image is only read
                // after the first is finished.
                mFirstNormalizedHistogram = CreateNormalizedHistogram(mFirstImage);
                mSecondNormalizedHistogram = CreateNormalizedHistogram(mSecondImage);

                var differenceSum = 0;
                for (int i = 0; i < 256; ++i)
                {
                    // A bin counts as different only when its share of pixels differs by more than
                    // half a percentage point.
                    if (Math.Abs(mFirstNormalizedHistogram[i] - mSecondNormalizedHistogram[i]) > 0.5)
                    {
                        differenceSum++;
                    }
                   
                }

                // Integer division floors the result: 10 differing bins give 1000/256 = 3%.
                int differencePercnet = differenceSum * 100 / 256;
                // With no differing bins the score is 0, and with all 256 differing it is 256 *
                // 100 / 256 = 100.
                var result = new DifferenceHistogramsResult(differencePercnet);

                DifferenceHistogramsResult = result;
            });
        }
        #endregion

        #region Private methods
        private double[] CreateNormalizedHistogram(Bitmap bitmap)
        {
            int pixCount = bitmap.Width * bitmap.Height;
            var histogram = GetHistogram(bitmap);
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
                    // Scans row by row, passing the column as x and the row as y.
                    var pix = bmp.GetPixel(j, i);
                    // The weights sum to 1.0, so white maps to 255 and the index stays within the
                    // array.
                    var greyScaleValue = (int)(0.3 * pix.R + 0.59 * pix.G + 0.11 * pix.B);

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
                // Multiplying by 100.0 forces floating-point division, so 500 pixels in a 100x100
                // image give 500 * 100.0 / 10000 = 5.0 percent.
                var normalizedValue = histogram[i] * 100.0 / bmpPixelsCount;
                normalizedHistogram[i] = normalizedValue;
            }

            return normalizedHistogram;
        } 
        #endregion
    }
}
