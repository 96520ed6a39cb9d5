/*
 * Runs up to four independent comparisons of two WPF bitmaps, chosen by the flags in
 * ComparisonOptions, and bundles their outputs into one ComparisonResult. Both sources are
 * converted once to GDI+ Bitmaps, which the percentage, border and pixel steps share. The
 * histogram step works on the original BitmapSource objects instead. The steps are awaited one
 * after another, not concurrently. Each step has its own try/catch, so a failing step adds a
 * message to the error list and leaves its output null while the later steps still run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Connecter;
using Microsoft.Win32;
namespace Connecter.Model
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// NonShared makes MEF create a fresh instance for every import. The class keeps no fields, so
    /// instances share no state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IImageComparer))]
    class ImageComparer : IImageComparer
    {
        /// <summary>
        /// A result is returned even when every step fails. An output stays null when its flag is
        /// off or its step threw, and the error list is empty only if every requested step
        /// succeeded.
        /// </summary>
        public async Task<ComparisonResult> GetFullComparisonAsync(BitmapSource firstBitmapSource, BitmapSource secondBitmapSource, ComparisonOptions comparisonOptions)
        {
            DifferenceHistogramsResult differenceHistogramsResult = null;
            IEnumerable<DifferenceResult> differenceResults = null;
            Bitmap differenceRectangles = null;
            IEnumerable<DifferenceOnlyResult> differenceOnly = null;
            List<string> errors = new List<string>();

            // The using block ends only after every awaited step has finished, so both bitmaps
            // stay valid for all of them. Because of ConfigureAwait(false), the code after each
            // await may continue on a thread-pool thread rather than the caller's context.
            using (Bitmap firstBitmap = BitmapConverter.BitmapFromSource(firstBitmapSource), secondBitmap = BitmapConverter.BitmapFromSource(secondBitmapSource))
            {
                if (comparisonOptions.GetHistograms)
                {
                    try
                    {
                        DifferencesHistogramsManager differencesHistogramsManager = await DifferencesHistogramsManager.CreateAsync(firstBitmapSource, secondBitmapSource).ConfigureAwait(false);
                        differenceHistogramsResult = differencesHistogramsManager.GetDifferenceHistogramsResult();
                    }
                    catch (Exception exception)
                    {
                        errors.Add("Error occurred while calculating histograms: " + exception.Message);
                    }
                }

                if (comparisonOptions.GetPercentage)
                {
                    try
                    {
                        // The rotation and flip flags come straight from the options and decide
                        // which transformed comparisons DifferencesManager performs.
                        var differencesManager = await DifferencesManager.CreateAsync(firstBitmap, secondBitmap, comparisonOptions.CompareWithRotation, comparisonOptions.CompareWithFlip, 3).ConfigureAwait(false);
                        differenceResults = differencesManager.GetDifferenceResults();
                    }
                    catch (Exception exception)
                    {
                        errors.Add("Error occurred while calculating percentage: " + exception.Message);
                    }
                }

                if (comparisonOptions.GetBorders)
                {
                    try
                    {
                        // The border comparison takes its settings from DifferencesBorderManager's
                        // own GetCompareOptions, not from comparisonOptions.
                        var compareOptions = DifferencesBorderManager.GetCompareOptions();
                        var differencesBorderManager = new DifferencesBorderManager(firstBitmap, secondBitmap, compareOptions);
                        var resultBitmap = await differencesBorderManager.GetImageDiffAsync().ConfigureAwait(false);

                        // This bitmap is created by the border manager and is not one of the two
                        // bitmaps disposed by the using block. It is handed to the caller inside
                        // the ComparisonResult.
                        differenceRectangles = resultBitmap;
                    }
                    catch (Exception exception)
                    {
                        errors.Add("Error occurred while calculating rectangles: " + exception.Message);
                    }
                }

                if (comparisonOptions.GetPixels)
                {
                    try
                    {
                        var differencesOnlyManager = await DifferencesOnlyManager.CreateAsync(firstBitmap, secondBitmap, 3).ConfigureAwait(false);
                        differenceOnly = differencesOnlyManager.GetDifferenceOnlyResults();
                    }
                    catch (Exception exception)
                    {
                        errors.Add("Error occurred while extracting different pixels: " + exception.Message);
                    }
                }
            }
            // Each error message starts with the name of the step that failed, so the caller can
            // tell which output is missing.
            return new ComparisonResult(differenceRectangles, differenceHistogramsResult, differenceResults, differenceOnly, errors);
        }
    }
}
