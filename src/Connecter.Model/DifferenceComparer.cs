/*
 * Measures how far a first image differs from a second image that is taken as is, turned 270°
 * clockwise, turned 180°, or turned 90° clockwise, with one comparer class for each case. Each
 * constructor reduces both images to a resized grayscale array and a normalized histogram. The
 * second image is first rotated on a private Bitmap copy where needed. CalculateDifferencesAsync
 * then hands these four arrays to DifferencesManager.CalculateDifferences on the thread pool,
 * together with the threshold and the class's TransformationType tag. The caller must construct
 * the comparer, await the task, and only then read DifferenceResult.
 */
using System.Drawing;
using System.Threading.Tasks;
namespace Connecter.Model
{
    /// <summary>
    /// This is the baseline comparer: neither image is transformed, and the result is tagged
    /// Rotation0.
    /// </summary>
    internal class DifferenceComparer0 : IDifferenceComparer
    {
        /// <summary>
        /// These arrays are filled once in the constructor and only read afterwards. The
        /// constructor keeps no reference to the Image arguments, so the background task works only
        /// on these arrays.
        /// </summary>
        private byte[,] mFirstGray;
        private byte[,] mSecondGray;
        private double[,] mFirstNormalizedHistogram;
        private double[,] mSecondNormalizedHistogram;
        /// <summary>
        /// This stays null until the task from CalculateDifferencesAsync has completed. It is
        /// assigned on a thread-pool thread, so read it only after awaiting that task.
        /// </summary>
        public DifferenceResult DifferenceResult { get; set; }

        public DifferenceComparer0(Image firstImage, Image secondImage)
        {
                mFirstGray = DifferencesManager.GetResizedGrayScale(firstImage);
                mFirstNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(firstImage);

                mSecondGray = DifferencesManager.GetResizedGrayScale(secondImage);
                mSecondNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(secondImage);
        }
        /// <summary>
        /// The threshold is passed through unchanged. Every call starts a new computation, and when
        /// that computation finishes it overwrites DifferenceResult.
        /// </summary>
        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesManager.CalculateDifferences(
                    mFirstGray, mSecondGray,
                    mFirstNormalizedHistogram,
                    mSecondNormalizedHistogram,
                    threshold,
                    TransformationType.Rotation0);
            });
        }
    }

    /// <summary>
    /// Compares the first image against the second image rotated by 270 degrees clockwise. That
    /// turn undoes a 90-degree clockwise rotation of the first image, and the result is tagged
    /// TransformationType.Rotation90.
    /// </summary>
    internal class DifferenceComparer90 : IDifferenceComparer
    {
        private byte[,] mFirstGray;
        private byte[,] mSecondGray;
        private double[,] mFirstNormalizedHistogram;
        private double[,] mSecondNormalizedHistogram;
        public DifferenceResult DifferenceResult { get; set; }


        public DifferenceComparer90(Image firstImage, Image secondImage)
        {
            mFirstGray = DifferencesManager.GetResizedGrayScale(firstImage);
            mFirstNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(firstImage);


            // RotateFlip rotates a bitmap in place, so rotating this new Bitmap leaves the
            // caller's secondImage unchanged.
            Bitmap secondBitmap = new Bitmap(secondImage);
            secondBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            mSecondGray = DifferencesManager.GetResizedGrayScale(secondBitmap);
            mSecondNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(secondBitmap);
            // The grayscale array and the histogram have both been taken from the rotated copy by
            // this point. Nothing else refers to the copy, so it is released here.
            secondBitmap.Dispose();
        }

        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesManager.CalculateDifferences(
                    mFirstGray, mSecondGray,
                    mFirstNormalizedHistogram,
                    mSecondNormalizedHistogram,
                    threshold,
                    TransformationType.Rotation90);
            });
        }
    }

    /// <summary>
    /// This comparer turns the second image by 180° before comparing. A half turn is the same in
    /// either direction, so unlike the 90 and 270 classes it needs no compensating angle.
    /// </summary>
    internal class DifferenceComparer180 : IDifferenceComparer
    {
        private byte[,] mFirstGray;
        private byte[,] mSecondGray;
        private double[,] mFirstNormalizedHistogram;
        private double[,] mSecondNormalizedHistogram;
        public DifferenceResult DifferenceResult { get; set; }


        public DifferenceComparer180(Image firstImage, Image secondImage)
        {
            mFirstGray = DifferencesManager.GetResizedGrayScale(firstImage);
            mFirstNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(firstImage);


            Bitmap secondBitmap = new Bitmap(secondImage);
            secondBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            mSecondGray = DifferencesManager.GetResizedGrayScale(secondBitmap);
            mSecondNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(secondBitmap);
            secondBitmap.Dispose();

        }

        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesManager.CalculateDifferences(
                    mFirstGray, mSecondGray,
                    mFirstNormalizedHistogram,
                    mSecondNormalizedHistogram,
                    threshold,
                    TransformationType.Rotation180);
            });
        }
    }
    /// <summary>
    /// This comparer turns the second image 90° clockwise, which undoes a 270° clockwise rotation
    /// of the first image. It mirrors DifferenceComparer90, where the angles are swapped.
    /// </summary>
    internal class DifferenceComparer270 : IDifferenceComparer
    {
        private byte[,] mFirstGray;
        private byte[,] mSecondGray;
        private double[,] mFirstNormalizedHistogram;
        private double[,] mSecondNormalizedHistogram;
        public DifferenceResult DifferenceResult { get; set; }


        public DifferenceComparer270(Image firstImage, Image secondImage)
        {
            mFirstGray = DifferencesManager.GetResizedGrayScale(firstImage);
            mFirstNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(firstImage);


            Bitmap secondBitmap = new Bitmap(secondImage);
            secondBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            mSecondGray = DifferencesManager.GetResizedGrayScale(secondBitmap);
            mSecondNormalizedHistogram = DifferencesManager.GetNormalizedHistogram(secondBitmap);
            secondBitmap.Dispose();
        }

        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesManager.CalculateDifferences(
                    mFirstGray, mSecondGray,
                    mFirstNormalizedHistogram,
                    mSecondNormalizedHistogram,
                    threshold,
                    TransformationType.Rotation270);
            });
        }
    }
}
