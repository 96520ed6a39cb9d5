using System.Drawing;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// Extracts the pixels that differ between the two images unchanged.
    /// </summary>
    internal class DifferenceOnlyComparer0 : IDifferenceOnlyComparer
    {
        private readonly Bitmap mFirstImage;
        private readonly Bitmap mSecondImage;

        /// <summary>
        /// This stays null until the task from CalculateDifferencesAsync completes.
        /// </summary>
        public DifferenceOnlyResult DifferenceResult { get; set; }

        public DifferenceOnlyComparer0(Bitmap firstImage, Bitmap secondImage)
        {
            mFirstImage = firstImage;
            mSecondImage = secondImage;
        }

        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesOnlyManager.CalculateDifferences(mFirstImage, mSecondImage, threshold, TransformationType.Rotation0);
            });
        }
    }

    /// <summary>
    /// Base of the comparers that turn or flip a copy of the second image first, so the caller's
    /// image is never changed.
    /// </summary>
    internal abstract class TransformedDifferenceOnlyComparerBase : IDifferenceOnlyComparer
    {
        private readonly Bitmap mFirstImage;
        private readonly Bitmap mSecondImage;
        private readonly TransformationType mTransformationType;

        public DifferenceOnlyResult DifferenceResult { get; set; }

        protected TransformedDifferenceOnlyComparerBase(Bitmap firstImage, Bitmap secondImage, RotateFlipType rotateFlip, TransformationType transformationType)
        {
            mFirstImage = firstImage;
            mSecondImage = new Bitmap(secondImage);
            mSecondImage.RotateFlip(rotateFlip);
            mTransformationType = transformationType;
        }

        public Task CalculateDifferencesAsync(byte threshold)
        {
            return Task.Run(() =>
            {
                DifferenceResult = DifferencesOnlyManager.CalculateDifferences(mFirstImage, mSecondImage, threshold, mTransformationType);
            });
        }
    }

    /// <summary>
    /// The second image is turned by 270 degrees clockwise, which undoes a 90-degree clockwise
    /// turn.
    /// </summary>
    internal class DifferenceOnlyComparer90 : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparer90(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.Rotate270FlipNone, TransformationType.Rotation90)
        {
        }
    }

    internal class DifferenceOnlyComparer180 : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparer180(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.Rotate180FlipNone, TransformationType.Rotation180)
        {
        }
    }

    /// <summary>
    /// The second image is turned by 90 degrees clockwise, which undoes a 270-degree clockwise
    /// turn.
    /// </summary>
    internal class DifferenceOnlyComparer270 : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparer270(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.Rotate90FlipNone, TransformationType.Rotation270)
        {
        }
    }

    internal class DifferenceOnlyComparerFlipX : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparerFlipX(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.RotateNoneFlipX, TransformationType.FlipX)
        {
        }
    }

    internal class DifferenceOnlyComparerFlipY : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparerFlipY(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.RotateNoneFlipY, TransformationType.FlipY)
        {
        }
    }

    internal class DifferenceOnlyComparerFlipXY : TransformedDifferenceOnlyComparerBase
    {
        public DifferenceOnlyComparerFlipXY(Bitmap firstImage, Bitmap secondImage)
            : base(firstImage, secondImage, RotateFlipType.RotateNoneFlipXY, TransformationType.FlipXY)
        {
        }
    }
}
