/*
 * Finds the pixels that differ between two bitmaps under several rotations and flips. CreateAsync
 * is the only way to get an instance. It checks that the sizes match or share an aspect ratio,
 * shrinks the larger image to the other's dimensions when needed, and picks the transformations
 * that fit that shape. It then creates one comparer per transformation and awaits each in turn,
 * and the results are read afterwards through GetDifferenceOnlyResults. The static
 * CalculateDifferences does the per-pixel work: it counts pixels whose channels differ by more
 * than a threshold and paints them into a new bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    internal class DifferencesOnlyManager
    {
        #region Constants
        /// <summary>
        /// Default for the threshold argument; a channel difference must exceed this value, so a
        /// difference of exactly 3 still counts as equal.
        /// </summary>
        const byte THRESHOLD = 3;
        #endregion

        #region Fields
        Bitmap mFirstImage;
        Bitmap mSecondImage;
        /// <summary>
        /// Holds the threshold passed to CreateAsync; every comparer receives it unchanged.
        /// </summary>
        byte mThreshold = 0;
        List<IDifferenceOnlyComparer> mDifferenceOnlyComparers;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: ValidateImages may replace one stored bitmap with a resized copy, and the
        /// comparers created in ExecuteComparison must receive those final images.
        /// ArgumentException from ValidateImages propagates when the shapes are incompatible.
        /// </summary>
        public async static Task<DifferencesOnlyManager> CreateAsync(Bitmap firstImage, Bitmap secondImage, byte threshold = THRESHOLD)
        {
            var manager = new DifferencesOnlyManager(firstImage, secondImage, threshold);
            var availableTransformations = manager.ValidateImages();
            await manager.ExecuteComparison(availableTransformations);

            return manager;
        }

        private DifferencesOnlyManager(Bitmap firstImage, Bitmap secondImage, byte threshold = THRESHOLD)
        {
            mFirstImage = firstImage;
            mSecondImage = secondImage;
            mThreshold = threshold;
        }
        #endregion

        #region Private members
        private List<TransformationType> ValidateImages()
        {
            var availableTransformations = new List<TransformationType>();
            // Two squares are handled first, so they get all seven transformations even though
            // they would also pass the ratio checks below.
            if (mFirstImage.Width == mFirstImage.Height && mSecondImage.Width == mSecondImage.Height)
            {
                if (mFirstImage.Width != mSecondImage.Width)
                {
                    ShrinkToSmallerSize(false);
                }

                availableTransformations.AddRange(new[] { TransformationType.Rotation0, TransformationType.Rotation90, TransformationType.Rotation180, TransformationType.Rotation270, TransformationType.FlipX, TransformationType.FlipY, TransformationType.FlipXY });
                return availableTransformations;
            }

            // Ratios are rounded to two decimals, so 400x300 and 800x600 match (1.33 each) while
            // 100x33 (3.03) and 300x100 (3.0) do not. Rotations by 90 and 270 are left out here
            // because they would swap width and height.
            if (Math.Round(mFirstImage.Width/(float)mFirstImage.Height, 2) == Math.Round(mSecondImage.Width/(float)mSecondImage.Height, 2))
            {
                if (mFirstImage.Width != mSecondImage.Width || mFirstImage.Height != mSecondImage.Height)
                {
                    ShrinkToSmallerSize(false);
                }

                availableTransformations.AddRange(new[] { TransformationType.Rotation0, TransformationType.Rotation180, TransformationType.FlipX, TransformationType.FlipY, TransformationType.FlipXY });
                return availableTransformations;
            }

            // Compares the first ratio with the second image's inverted ratio; 400x300 against
            // 300x400 gives 1.33 on both sides, so only quarter-turn rotations can line the images
            // up.
            if (Math.Round(mFirstImage.Width / (float)mFirstImage.Height, 2) == Math.Round(mSecondImage.Height / (float)mSecondImage.Width, 2))
            {
                if (mFirstImage.Width != mSecondImage.Height || mFirstImage.Height != mSecondImage.Width)
                {
                    ShrinkToSmallerSize(isRotated: true);
                }

                availableTransformations.AddRange(new[] { TransformationType.Rotation90, TransformationType.Rotation270 });
                return availableTransformations;
            }

            throw new ArgumentException("Bitmaps must have same size or at least same ratio.");
        }

        /// <summary>
        /// Replaces whichever image is larger with a resized copy that matches the other's exact
        /// size. The caller's bitmaps are left as they were, because Resize draws into a new
        /// Bitmap. With isRotated, the target is the other image's size with width and height
        /// swapped: a first image of 800x600 and a second of 300x400 resize the first to 400x300.
        /// </summary>
        private void ShrinkToSmallerSize(bool isRotated)
        {
            if (isRotated)
            {
                if (mFirstImage.Width > mSecondImage.Height)
                {
                    mFirstImage = (Bitmap)mFirstImage.Resize(mSecondImage.Height, mSecondImage.Width);
                    return;
                }

                mSecondImage = (Bitmap)mSecondImage.Resize(mFirstImage.Height, mFirstImage.Width);
                return;
            }

            // Only widths are compared; when the ratios match, that also decides which image is
            // taller.
            if (mFirstImage.Width > mSecondImage.Width)
            {
                mFirstImage = (Bitmap)mFirstImage.Resize(mSecondImage.Width, mSecondImage.Height);
                return;
            }

            mSecondImage = (Bitmap)mSecondImage.Resize(mFirstImage.Width, mFirstImage.Height);
        }

        /// <summary>
        /// Same logic as the rotated branch of ShrinkToSmallerSize.
        /// </summary>
        private void ShrinkToSmallerSizeRotated()
        {
            if (mFirstImage.Width > mSecondImage.Height)
            {
                mFirstImage = (Bitmap)mFirstImage.Resize(mSecondImage.Height, mSecondImage.Width);
                return;
            }

            mSecondImage = (Bitmap)mSecondImage.Resize(mFirstImage.Height, mFirstImage.Width);
        }

        /// <summary>
        /// Creates comparers in the order of availableTransformations, so results come back in that
        /// order. Each comparison is awaited before the next starts, so they run one after another
        /// rather than concurrently.
        /// </summary>
        private async Task ExecuteComparison(List<TransformationType> availableTransformations)
        {
            mDifferenceOnlyComparers = new List<IDifferenceOnlyComparer>();

            foreach (var transformation in availableTransformations)
            {
                switch (transformation)
                {
                    case TransformationType.Rotation0:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparer0(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.Rotation90:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparer90(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.Rotation180:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparer180(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.Rotation270:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparer270(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.FlipX:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparerFlipX(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.FlipY:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparerFlipY(mFirstImage, mSecondImage));
                        break;
                    case TransformationType.FlipXY:
                        mDifferenceOnlyComparers.Add(new DifferenceOnlyComparerFlipXY(mFirstImage, mSecondImage));
                        break;
                }
            }

            foreach (var comparer in mDifferenceOnlyComparers)
            {
                await comparer.CalculateDifferencesAsync(mThreshold);
            }
        }
        #endregion

        #region Public members
        public IEnumerable<DifferenceOnlyResult> GetDifferenceOnlyResults()
        {
            // Select is deferred, so each comparer's DifferenceResult is read when the sequence is
            // enumerated, not when this method returns.
            return mDifferenceOnlyComparers.Select(c => c.DifferenceResult).AsEnumerable();
        }
        /// <summary>
        /// Assumes both bitmaps have the same orientation and that secondImage is at least as wide
        /// and as high as firstImage, since the loops use only firstImage's size. Where pixels
        /// differ, the result bitmap holds copies of the second image's pixels; elsewhere its
        /// pixels are left untouched.
        /// </summary>
        public static DifferenceOnlyResult CalculateDifferences(Bitmap firstImage, Bitmap secondImage, byte threshold, TransformationType transformationType)
        {
            Bitmap resultBitmap = null;
            var differentPixels = 0;
            BitmapData firstImageData = null;
            BitmapData secondImageData = null;
            BitmapData resultBitmapData = null;
            try
            {
                resultBitmap = new Bitmap(firstImage.Width, firstImage.Height);

                // LockBits with Format32bppArgb exposes four bytes per pixel in the memory order
                // blue, green, red, alpha, whatever the bitmap's own format is. The pointer
                // arithmetic below relies on that layout.
                firstImageData = firstImage.LockBits(new Rectangle(0, 0, firstImage.Width, firstImage.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                secondImageData = secondImage.LockBits(new Rectangle(0, 0, secondImage.Width, secondImage.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                resultBitmapData = resultBitmap.LockBits(new Rectangle(0, 0, resultBitmap.Width, resultBitmap.Height),
                    ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                var scan0 = firstImageData.Scan0;
                var scan02 = secondImageData.Scan0;
                var scan0Res = resultBitmapData.Scan0;
                // Each bitmap has its own stride, the bytes per row including any padding, so row
                // starts are computed separately for each bitmap.
                var stride = firstImageData.Stride;
                var stride2 = secondImageData.Stride;
                var strideRes = resultBitmapData.Stride;
                var nWidth = firstImage.Width;
                var nHeight = firstImage.Height ;

                // Rows are processed in parallel. Each iteration touches only its own row of each
                // buffer, so only the shared counter needs synchronisation.
                Parallel.For(0, nHeight, y =>
                {
                    unsafe
                    {
                        byte* row = (byte*)scan0.ToPointer() + (y * stride);
                        byte* row2 = (byte*)scan02.ToPointer() + (y * stride2);
                        byte* row3 = (byte*)scan0Res.ToPointer() + (y * strideRes);

                        for (int x = 0; x < nWidth; ++x)
                        {

                            // The absolute difference of two bytes is at most 255, so the cast to
                            // byte never truncates.
                            var colorDistance1 = (byte)Math.Abs(row[0] - row2[0]);
                            var colorDistance2 = (byte)Math.Abs(row[1] - row2[1]);
                            var colorDistance3 = (byte)Math.Abs(row[2] - row2[2]);

                            // A pixel counts as different when blue, green or red differs by more
                            // than threshold; alpha is copied but not compared. With threshold 3,
                            // channel values 100 and 104 differ, while 100 and 103 do not.
                            if (colorDistance1 > threshold || colorDistance2 > threshold || colorDistance3 > threshold)
                            {
                                row3[0] = row2[0];
                                row3[1] = row2[1];
                                row3[2] = row2[2];
                                row3[3] = row2[3];

                                // Interlocked keeps the count correct when several rows increment
                                // it at the same time.
                                Interlocked.Increment(ref differentPixels);
                            }


                            row = row + 4;
                            row2 = row2 + 4;
                            row3 = row3 + 4;
                        }
                    }
                });

                // Unlocking commits the written pixels into resultBitmap, so it must happen before
                // the bitmap is used.
                firstImage.UnlockBits(firstImageData);
                secondImage.UnlockBits(secondImageData);
                resultBitmap.UnlockBits(resultBitmapData);
            }
            catch
            {
                // On any exception, the catch unlocks whatever was already locked, ignores errors
                // from doing so, and disposes the partial result. Execution then falls through, so
                // the method still returns a result, with a null bitmap.
                if (firstImageData != null)
                {
                    try
                    {
                        firstImage.UnlockBits(firstImageData);
                    }
                    catch { }
                }
                if (secondImageData != null)
                {
                    try
                    {
                        secondImage.UnlockBits(secondImageData);
                    }
                    catch { }
                }
                if (resultBitmapData != null)
                {
                    try
                    {
                        resultBitmap.UnlockBits(resultBitmapData);
                    }
                    catch { }
                }

                if (resultBitmap != null)
                {
                    resultBitmap.Dispose();
                    resultBitmap = null;
                }
            }

            // Gives a percentage of the first image's pixels; 50 differing pixels in a 20x20 image
            // give 12.5. Width is cast to float first, so the product is computed in floating
            // point rather than int.
            var differentPixelsInPercent = differentPixels * 100f / ((float)firstImage.Width * firstImage.Height);
            return new DifferenceOnlyResult(differentPixelsInPercent, resultBitmap, transformationType);
        }
        #endregion
    }
}
