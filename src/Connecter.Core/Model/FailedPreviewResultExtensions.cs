/*
 * Turns the failed preview additions into one message for the user, or null when there is nothing
 * to show. With a single image path, the first failure's status is worded on its own under a
 * heading. With several paths, failures are grouped by status and each group gets one line: the
 * singular text for one failure, or the count plus plural text otherwise. A heading then states
 * how many failed. Already-added failures can be left out through the options, and a message whose
 * body turns out empty becomes null.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connecter.Model
{
    public static class FailedPreviewResultExtensions
    {
        public static string BuildErrorMessage(this IEnumerable<FailedPreviewResult> results,
            IEnumerable<FilePath> imagePaths, FailedPreviewResultErrorMessageOptions options = FailedPreviewResultErrorMessageOptions.None)
        {
            string resultErrorMessage = null;

            // results is enumerated again further down, so a lazy sequence is evaluated more than
            // once.
            int failedPreviewsCount = results.Count();

            if (failedPreviewsCount > 0)
            {
                // The branch depends on the number of image paths, not the number of failures.
                // With one path only results.First() is reported, even if more results were passed
                // in.
                if (imagePaths.Count() == 1)
                {
                    // We don't have any batch error display, need to make a small hack to
                    // show the error the same we show a batch error if there is only one image
                    resultErrorMessage = BuildErrorMessageForSingleImage(results.First(), options);
                }
                else
                {
                    resultErrorMessage = BuildErrorMessageForMultipleImages(results, imagePaths, options, failedPreviewsCount);
                }
            }

            return resultErrorMessage;
        }

        private static string BuildErrorMessageForSingleImage(FailedPreviewResult error, FailedPreviewResultErrorMessageOptions options)
        {
            string resultErrorMessage = null;

            // A null text, as for an already-added image when SkipAlreadyAddedErrors is set, makes
            // the whole message null.
            string imageErrorMessage = error.Status.ToDisplayErrorText(options);
            if (StringUtil.IsNotNullOrEmpty(imageErrorMessage))
            {
                StringBuilder sb = new StringBuilder();
                // The message is a heading line, a blank line, then the error text with no
                // trailing newline.
                sb.AppendLine("Adding preview failed");
                sb.AppendLine();
                sb.AppendFormat("{0}", imageErrorMessage);

                resultErrorMessage = sb.ToString();
            }

            return resultErrorMessage;
        }

        private static string BuildErrorMessageForMultipleImages(IEnumerable<FailedPreviewResult> results,
            IEnumerable<FilePath> imagePaths, FailedPreviewResultErrorMessageOptions options,
            int failedPreviewsCount)
        {
            // Building the body first lets the method return null when every group was suppressed,
            // so a heading is never shown without details.
            string errorsText = GetErrorText(results, options);
            if (StringUtil.IsNullOrEmpty(errorsText))
            {
                return null;
            }

            StringBuilder errorMessage = new StringBuilder();

            // For example, 1 failure gives "Adding 1 preview failed". 5 failures out of 5 paths
            // give "Adding previews failed", and 3 out of 5 give "Adding 3 previews failed".
            if (failedPreviewsCount == 1)
            {
                errorMessage.AppendLine("Adding 1 preview failed");
            }
            else if (failedPreviewsCount == imagePaths.Count())
            {
                errorMessage.AppendLine("Adding previews failed");
            }
            else
            {
                errorMessage.AppendFormat("Adding {0} previews failed", failedPreviewsCount);
                errorMessage.AppendLine();
            }
            errorMessage.AppendLine();
            errorMessage.Append(errorsText);

            return errorMessage.ToString();
        }

        private static string GetErrorText(IEnumerable<FailedPreviewResult> results, FailedPreviewResultErrorMessageOptions options)
        {
            StringBuilder errorText = new StringBuilder();
            // Groups the results by Status, so each status adds at most one line to the text.
            foreach (var errorsPair in results.ToDictionaryOfList(r => r.Status))
            {
                string error = errorsPair.ToDisplayErrorText(options);

                if (StringUtil.IsNotNullOrEmpty(error))
                {
                    // AppendLine adds a newline after the last line as well, so the body ends with
                    // one.
                    errorText.AppendLine(error);
                }
            }

            return errorText.ToString();
        }

        /// <summary>
        /// Singular wording for a single failure. It returns null only for ImageAlreadyAdded when
        /// options equals SkipAlreadyAddedErrors exactly. Any status not listed gets the generic
        /// text.
        /// </summary>
        private static string ToDisplayErrorText(this ImageFailedStatus status, FailedPreviewResultErrorMessageOptions options)
        {
            switch (status)
            {
                case ImageFailedStatus.ImageNotReadable:
                    return "The image is not readable";

                case ImageFailedStatus.PathNotSupported:
                    return "The image is from a folder that is not supported";

                case ImageFailedStatus.ImageAlreadyAdded:
                    if (options == FailedPreviewResultErrorMessageOptions.SkipAlreadyAddedErrors)
                    {
                        return null;
                    }

                    return "The image is already added as a preview";

                case ImageFailedStatus.ImageContentNotAvailableOnDisk:
                    return "The content of the asset is not available on disk";

                default:
                    return "Unexpected error occured";
            }
        }

        private static string ToDisplayErrorText(this KeyValuePair<ImageFailedStatus, List<FailedPreviewResult>> pair,
            FailedPreviewResultErrorMessageOptions options)
        {
            var status = pair.Key;
            var count = pair.Value.Count;

            // A group of one reuses the singular text with no count. For example, one unreadable
            // image gives "The image is not readable".
            if (count == 1)
            {
                return ToDisplayErrorText(status, options);
            }

            string errorMessage = null;

            switch (pair.Key)
            {
                case ImageFailedStatus.ImageNotReadable:
                    errorMessage = "The images are not readable";
                    break;

                case ImageFailedStatus.PathNotSupported:
                    errorMessage = "The images are from folders that are not supported";
                    break;

                case ImageFailedStatus.ImageAlreadyAdded:
                    if (options != FailedPreviewResultErrorMessageOptions.SkipAlreadyAddedErrors)
                    {
                        errorMessage = "The images are already added as previews";
                    }
                    // With SkipAlreadyAddedErrors, errorMessage stays null, so this group returns
                    // null and GetErrorText drops it.
                    break;

                case ImageFailedStatus.ImageContentNotAvailableOnDisk:
                    errorMessage = "The content of the asset is not available on disk";
                    break;

                default:
                    // For example, 2 failures with an unlisted status produce "2 with Unknown
                    // error".
                    errorMessage = "with Unknown error";
                    break;
            }

            if (StringUtil.IsNotNullOrEmpty(errorMessage))
            {
                // The plural text is prefixed with the group size. For example, three unreadable
                // images give "3 The images are not readable".
                return $"{count} {errorMessage}";
            }

            return null;
        }
    }
}
