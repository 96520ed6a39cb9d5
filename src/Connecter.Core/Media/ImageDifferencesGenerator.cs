/*
 * Compares two images pixel by pixel and produces a bitmap marking where they differ, reporting
 * the outcome through ImageDifferencesResult instead of throwing. GetDifferencesAsync converts WPF
 * BitmapSource inputs to System.Drawing bitmaps and passes them to GenerateDifferencesAsync. That
 * method builds a private instance holding both images, threshold and marker color, validates them
 * and shrinks one if needed so both have equal dimensions, then runs CalculateDifferencesOnly on a
 * thread-pool thread. CalculateDifferences and CalculateDifferencesOnly are also public and can be
 * called directly, but their pointer walk uses the first image's width and height for every image
 * involved.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Media
{
    public class ImageDifferencesGenerator
    {
        #region Consts

        /// <summary>
        /// Default per-channel tolerance for GenerateDifferencesAsync; a channel must differ by
        /// more than this, so by 4 or more, for a pixel to count as different.
        /// </summary>
        private const byte THRESHOLD = 3;

        #endregion

        #region Field members;

        /// <summary>
        /// Both images start as the caller's bitmaps; ShrinkToSmallerSize may replace one of them
        /// with a resized copy so the two match in size before comparison.
        /// </summary>
        private System.Drawing.Bitmap mFirstImage;

        private System.Drawing.Bitmap mSecondImage;

        /// <summary>
        /// Per-channel limit; a channel difference greater than this value marks the pixel.
        /// </summary>
        private byte mThreshold;

        /// <summary>
        /// Color written into the output for each differing pixel, alpha included.
        /// </summary>
        private System.Windows.Media.Color mColor;

        #endregion

        #region Public methods

        /// <summary>
        /// Converts both WPF images to System.Drawing bitmaps, compares them and disposes the
        /// converted bitmaps afterwards; the result holds newly created bitmaps, so that disposal
        /// does not affect it. ConfigureAwait(false) keeps the code after each await off the
        /// caller's synchronization context.
        /// </summary>
        public static async Task<ImageDifferencesResult> GetDifferencesAsync(BitmapSource image1, BitmapSource image2, System.Windows.Media.Color color, byte threshold)
        {
            using (var bitmap1 = await BitmapConverter.BitmapFromSourceAsync(image1).ConfigureAwait(false))
            using (var bitmap2 = await BitmapConverter.BitmapFromSourceAsync(image2).ConfigureAwait(false))
            {
                // Awaiting inside the using blocks keeps both converted bitmaps alive until the
                // comparison task has finished reading them.
                return await ImageDifferencesGenerator.GenerateDifferencesAsync(bitmap1, bitmap2, color, threshold).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Any exception from validation, resizing or comparison becomes a Failed result carrying
        /// the exception message, so callers check Status rather than catching; the
        /// ArgumentException that ValidateImages throws for mismatched ratios ends up here the same
        /// way.
        /// </summary>
        public static async Task<ImageDifferencesResult> GenerateDifferencesAsync(System.Drawing.Bitmap firstImage, System.Drawing.Bitmap secondImage, System.Windows.Media.Color color, byte threshold = THRESHOLD)
        {
            try
            {
                var compareImagesCommand = new ImageDifferencesGenerator(firstImage, secondImage, threshold, color);

                // Must run before the comparison: it rejects images whose ratios differ and
                // resizes one image so both have identical dimensions, which the pointer walk
                // relies on.
                compareImagesCommand.ValidateImages();

                return await compareImagesCommand.ExecuteComparisonAsync().ConfigureAwait(false);
            }
            catch (ArgumentException argex)
            {
                return ImageDifferencesResult.Failed(argex.Message);
            }
            catch (Exception ex)
            {
                return ImageDifferencesResult.Failed(ex.Message);
            }
        }

        /// <summary>
        /// Only GenerateDifferencesAsync creates instances, one per comparison, so the fields are
        /// not shared between calls.
        /// </summary>
        private ImageDifferencesGenerator(System.Drawing.Bitmap firstImage, System.Drawing.Bitmap secondImage, byte threshold, System.Windows.Media.Color color)
        {
            mFirstImage = firstImage;
            mSecondImage = secondImage;

            mThreshold = threshold;
            mColor = color;
        }

        /// <summary>
        /// Two square images of any size are accepted. Otherwise their width/height ratios, rounded
        /// to two decimals, must match or an ArgumentException is thrown. Differing sizes trigger
        /// shrinking.
        /// </summary>
        private void ValidateImages()
        {
            // Square case: 100x100 against 50x50 passes and the first image is shrunk to 50x50;
            // two equal squares skip resizing.
            if (mFirstImage.Width == mFirstImage.Height && mSecondImage.Width == mSecondImage.Height)
            {
                if (mFirstImage.Width != mSecondImage.Width)
                {
                    this.ShrinkToSmallerSize();
                }
            }
            else
            {
                // Ratios are compared after rounding to two decimals: 1920x1080 and 1280x720 both
                // give 1.78 and pass, while a 4:3 image gives 1.33 and is rejected against 16:9.
                if (Math.Round((float)mFirstImage.Width / mFirstImage.Height, 2) == Math.Round((float)mSecondImage.Width / mSecondImage.Height, 2)) {
                    // Same ratio but different size, for example 200x100 against 100x50, needs
                    // shrinking; equal sizes go straight to comparison.
                    if (mFirstImage.Width != mSecondImage.Width || mFirstImage.Height != mSecondImage.Height)
                    {
                        this.ShrinkToSmallerSize();
                    }
                }
                else
                {
                    throw new ArgumentException("Bitmaps must have same size or at least same ratio.");
                }                
            }
        }

        private void ShrinkToSmallerSize()
        {
            // The wider image is resized to the exact width and height of the other, so afterwards
            // both have identical dimensions; with equal widths the second image is resized to the
            // first. Example: first 200x100, second 100x50, so the first becomes a new 100x50
            // bitmap.
            if (mFirstImage.Width > mSecondImage.Width)
            {
                // ImageExtension.Resize creates its result as a Bitmap, so this cast holds.
                var shrinkedImage = (Bitmap)mFirstImage.Resize(mSecondImage.Width, mSecondImage.Height);
                mFirstImage = shrinkedImage;
            }
            else
            {
                var shrinkedImage = (Bitmap)mSecondImage.Resize(mFirstImage.Width, mFirstImage.Height);
                mSecondImage = shrinkedImage;
            }
        }

        private Task<ImageDifferencesResult> ExecuteComparisonAsync()
        {
            // Runs the pixel walk on a thread-pool thread so the awaiting caller is not blocked;
            // it uses CalculateDifferencesOnly, so the result carries one marker image and
            // DifferenceImage2 is null.
            return Task.Run(()
                   =>
            {
                return ImageDifferencesGenerator.CalculateDifferencesOnly(mFirstImage, mSecondImage, mThreshold, mColor);
            });
        }

        /// <summary>
        /// Builds two outputs, each a copy of its source with every differing pixel replaced by the
        /// marker color, so differences can be shown on both originals. On success the caller
        /// receives the new bitmaps; on any exception the locked bits are released, the outputs
        /// disposed and a Failed result returned.
        /// </summary>
        public static ImageDifferencesResult CalculateDifferences(Bitmap firstImage, Bitmap secondImage, byte threshold, System.Windows.Media.Color color)
        {
            Bitmap resultImage1 = null;
            Bitmap resultImage2 = null;

            BitmapData firstImageData = null;
            BitmapData secondImageData = null;
            BitmapData resultImage1Data = null;
            BitmapData resultImage2Data = null;

            try
            {
                // new Bitmap(width, height) creates a 32bpp ARGB image, matching the format
                // requested when locking below.
                resultImage1 = new Bitmap(firstImage.Width, firstImage.Height);
                resultImage2 = new Bitmap(secondImage.Width, secondImage.Height);

                // Locking with Format32bppArgb gives four bytes per pixel whatever the stored
                // format, which the fixed step of 4 in the loop depends on. Storing each lock in
                // its variable lets the catch block unlock only what was actually locked.
                firstImageData = firstImage.LockBits(new Rectangle(0, 0, firstImage.Width, firstImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                secondImageData = secondImage.LockBits(new Rectangle(0, 0, secondImage.Width, secondImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                resultImage1Data = resultImage1.LockBits(new Rectangle(0, 0, resultImage1.Width, resultImage1.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                resultImage2Data = resultImage2.LockBits(new Rectangle(0, 0, resultImage2.Width, resultImage2.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);


                var scan0 = firstImageData.Scan0;
                var scan02 = secondImageData.Scan0;
                var scan0Res = resultImage1Data.Scan0;
                var scan02Res = resultImage2Data.Scan0;

                // Stride is the byte length of one row including any padding and may differ
                // between images, so each pointer is offset by its own stride.
                var stride1 = firstImageData.Stride;
                var stride2 = secondImageData.Stride;
                var stride1Res = resultImage1Data.Stride;
                var stride2Res = resultImage2Data.Stride;

                // Width and height come from the first image only and drive the walk over the
                // second image and both outputs as well.
                var nWidth = firstImage.Width;
                var nHeight = firstImage.Height;


                // Processes one row y; each call reads and writes only its own row, so rows can
                // run in parallel without locking.
                var generateDifferences = new Action<int>(y =>
                {
                    unsafe
                    {
                        byte* dataPointer1 = (byte*)scan0.ToPointer();
                        dataPointer1 += y * stride1;

                        byte* dataPointer2 = (byte*)scan02.ToPointer();
                        dataPointer2 += y * stride2;

                        byte* dataPointer1Res = (byte*)scan0Res.ToPointer();
                        dataPointer1Res += y * stride1Res;

                        byte* dataPointer2Res = (byte*)scan02Res.ToPointer();
                        dataPointer2Res += y * stride2Res;

                        for (var x = 0; x < nWidth; ++x)
                        {
                            // Format32bppArgb stores bytes in B, G, R, A order in memory. The
                            // absolute difference of two bytes lies between 0 and 255, so the cast
                            // to byte keeps it. Alpha is not compared.
                            var b = (byte)Math.Abs(dataPointer1[0] - dataPointer2[0]);
                            var g = (byte)Math.Abs(dataPointer1[1] - dataPointer2[1]);
                            var r = (byte)Math.Abs(dataPointer1[2] - dataPointer2[2]);



                            // A pixel is marked when any one channel differs by more than the
                            // threshold: with threshold 3, blue 100 against 104 gives 4 and marks
                            // it, while 100 against 103 gives 3 and keeps it.
                            if (b > threshold || g > threshold || r > threshold)
                            {
                                dataPointer1Res[0] = color.B;
                                dataPointer1Res[1] = color.G;
                                dataPointer1Res[2] = color.R;
                                dataPointer1Res[3] = color.A;

                                dataPointer2Res[0] = color.B;
                                dataPointer2Res[1] = color.G;
                                dataPointer2Res[2] = color.R;
                                dataPointer2Res[3] = color.A;
                            }
                            else
                            {
                                // Matching pixels are copied unchanged, alpha included, so each
                                // output looks like its source except at the differences.
                                dataPointer1Res[0] = dataPointer1[0];
                                dataPointer1Res[1] = dataPointer1[1];
                                dataPointer1Res[2] = dataPointer1[2];
                                dataPointer1Res[3] = dataPointer1[3];

                                dataPointer2Res[0] = dataPointer2[0];
                                dataPointer2Res[1] = dataPointer2[1];
                                dataPointer2Res[2] = dataPointer2[2];
                                dataPointer2Res[3] = dataPointer2[3];
                            }

                            // Advance all four pointers by one 4-byte pixel.
                            dataPointer1 += 4;
                            dataPointer2 += 4;
                            dataPointer1Res += 4;
                            dataPointer2Res += 4;
                        }
                    }
                });

                // Runs the row action for y from 0 to nHeight - 1 across threads and returns only
                // when all rows are done, so the bits are not unlocked while a row is still being
                // written.
                Parallel.For(0, nHeight, generateDifferences);
                
                // Unlocking commits the written pixels to the output bitmaps and releases the
                // inputs.
                firstImage.UnlockBits(firstImageData);
                secondImage.UnlockBits(secondImageData);
                resultImage1.UnlockBits(resultImage1Data);
                resultImage2.UnlockBits(resultImage2Data);
            }
            catch (Exception ex)
            {                
                // Each UnlockBits is wrapped so a failure on one image does not stop the others
                // from being released or the outputs from being disposed.
                if (firstImageData != null)
                {
                    try { firstImage.UnlockBits(firstImageData); } catch { }
                }
                if (secondImageData != null)
                {
                    try { secondImage.UnlockBits(secondImageData); } catch { }
                }
                if (resultImage1Data != null)
                {
                    try { resultImage1.UnlockBits(resultImage1Data); } catch { }
                }
                if (resultImage2Data != null)
                {
                    try { resultImage2.UnlockBits(resultImage2Data); } catch { }
                }

                // A Failed result carries no images, so the outputs are disposed here.
                if (resultImage1 != null)
                {
                    resultImage1.Dispose();
                    resultImage1 = null;
                }
                if (resultImage2 != null)
                {
                    resultImage2.Dispose();
                    resultImage2 = null;
                }

                return ImageDifferencesResult.Failed(ex.Message);
            }

            return ImageDifferencesResult.Successful(resultImage1, resultImage2);
        }

        /// <summary>
        /// Same walk as CalculateDifferences but with a single output, sized like the first image,
        /// that is transparent where pixels match and painted with the marker color where they
        /// differ, so it can be laid over either image.
        /// </summary>
        public static ImageDifferencesResult CalculateDifferencesOnly(Bitmap firstImage, Bitmap secondImage, byte threshold, System.Windows.Media.Color color)
        {
            Bitmap resultImage1 = null;

            BitmapData firstImageData = null;
            BitmapData secondImageData = null;
            BitmapData resultImage1Data = null;

            try
            {
                resultImage1 = new Bitmap(firstImage.Width, firstImage.Height);

                firstImageData = firstImage.LockBits(new Rectangle(0, 0, firstImage.Width, firstImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                secondImageData = secondImage.LockBits(new Rectangle(0, 0, secondImage.Width, secondImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                resultImage1Data = resultImage1.LockBits(new Rectangle(0, 0, resultImage1.Width, resultImage1.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                var scan0 = firstImageData.Scan0;
                var scan02 = secondImageData.Scan0;
                var scan0Res = resultImage1Data.Scan0;

                var stride1 = firstImageData.Stride;
                var stride2 = secondImageData.Stride;
                var stride1Res = resultImage1Data.Stride;

                var nWidth = firstImage.Width;
                var nHeight = firstImage.Height;

                var generateDifferences = new Action<int>(y =>
                {
                    unsafe
                    {
                        byte* dataPointer1 = (byte*)scan0.ToPointer();
                        dataPointer1 += y * stride1;

                        byte* dataPointer2 = (byte*)scan02.ToPointer();
                        dataPointer2 += y * stride2;

                        byte* dataPointer1Res = (byte*)scan0Res.ToPointer();
                        dataPointer1Res += y * stride1Res;
                        
                        for (var x = 0; x < nWidth; ++x)
                        {
                            var b = (byte)Math.Abs(dataPointer1[0] - dataPointer2[0]);
                            var g = (byte)Math.Abs(dataPointer1[1] - dataPointer2[1]);
                            var r = (byte)Math.Abs(dataPointer1[2] - dataPointer2[2]);

                            if (b > threshold || g > threshold || r > threshold)
                            {
                                dataPointer1Res[0] = color.B;
                                dataPointer1Res[1] = color.G;
                                dataPointer1Res[2] = color.R;
                                dataPointer1Res[3] = color.A;
                            }
                            else
                            {
                                // All four bytes zero is fully transparent, leaving matching areas
                                // invisible in the overlay.
                                dataPointer1Res[0] = 0;
                                dataPointer1Res[1] = 0;
                                dataPointer1Res[2] = 0;
                                dataPointer1Res[3] = 0;
                            }

                            dataPointer1 += 4;
                            dataPointer2 += 4;
                            dataPointer1Res += 4;
                        }
                    }
                });

                Parallel.For(0, nHeight, generateDifferences);

                firstImage.UnlockBits(firstImageData);
                secondImage.UnlockBits(secondImageData);
                resultImage1.UnlockBits(resultImage1Data);
            }
            catch (Exception ex)
            {                
                if (firstImageData != null)
                {
                    try { firstImage.UnlockBits(firstImageData); } catch { }
                }
                if (secondImageData != null)
                {
                    try { secondImage.UnlockBits(secondImageData); } catch { }
                }
                if (resultImage1Data != null)
                {
                    try { resultImage1.UnlockBits(resultImage1Data); } catch { }
                }

                if (resultImage1 != null)
                {
                    resultImage1.Dispose();
                    resultImage1 = null;
                }

                return ImageDifferencesResult.Failed(ex.Message);
            }

            // The second slot is null because only one output is produced.
            return ImageDifferencesResult.Successful(resultImage1, null);
        }

        #endregion
    }

    
}
