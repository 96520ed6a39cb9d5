/*
 * Outcome of an image comparison whose properties can only be set through the Successful or Failed
 * factories. A successful result holds the difference bitmaps, either of which may be null, with
 * an empty message; a failed one holds no bitmaps and the error message.
 */
using System;
using System.Drawing;

namespace Connecter.Media
{
    public class ImageDifferencesResult
    {
        /// <summary>
        /// This class does not dispose its bitmaps; whoever holds the result is responsible for
        /// them.
        /// </summary>
        public Bitmap DifferenceImage1 { get; private set; }

        public Bitmap DifferenceImage2 { get; private set; }

        public ImageDifferencesStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public static ImageDifferencesResult Successful(Bitmap differenceImage1, Bitmap differenceImage2)
        {
            return new ImageDifferencesResult(differenceImage1, differenceImage2, ImageDifferencesStatus.Successful, String.Empty);
        }

        public static ImageDifferencesResult Failed(string errorMessage)
        {
            return new ImageDifferencesResult(null, null, ImageDifferencesStatus.Failed, errorMessage);
        }

        private ImageDifferencesResult(
            Bitmap differenceImage1,
            Bitmap differenceImage2,
            ImageDifferencesStatus status,
            string errorMessage)
        {
            DifferenceImage1 = differenceImage1;
            DifferenceImage2 = differenceImage2;
            Status = status;
            ErrorMessage = errorMessage;
        }
    }
}
