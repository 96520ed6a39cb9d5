/*
 * Turns failed preview results into a message for the user, or returns null when there are none.
 * With one requested image it shows a headline and that result's status text. With several images
 * it picks a headline from the failure count compared with the image count, then adds one line per
 * distinct status. Both ToDisplayErrorString overloads throw NotSupportedException for a status
 * they have no text for.
 */
using System;
using System.Linq;
using Connecter.IO;
using System.Collections.Generic;
using Connecter.Model;
using System.Text;

namespace Connecter
{
    public static class FailedPreviewResultExtensions
    {
        public static string BuildErrorMessage(this IEnumerable<FailedPreviewResult> results, IEnumerable<FilePath> imagePaths)
        {
            var failedResults = results.Count();

            if (failedResults == 0)
                return null;

            StringBuilder sb = new StringBuilder();

            // Branches on how many images were requested, not on how many failed. With one image,
            // the first failed result is the only one described.
            if (imagePaths.Count() == 1)
            {
                // single preview
                var result = results.First();
                sb.AppendLine("Adding preview failed");
                sb.AppendLine();
                sb.Append(result.Status.ToDisplayErrorString());
            }
            else
            {
                // Picks the headline. For example, 1 failure gives "Adding 1 preview failed", 5 of
                // 5 gives "Adding previews failed", and 3 of 5 gives "Adding 3 previews failed".
                if (failedResults == 1)
                {
                    sb.AppendLine("Adding 1 preview failed");
                }
                else if (failedResults == imagePaths.Count())
                {
                    sb.AppendLine($"Adding previews failed");
                }
                else
                {
                    sb.AppendFormat($"Adding {failedResults} previews failed");
                    sb.AppendLine();
                }

                sb.AppendLine();

                // Groups the results by status, so each status is printed once with its count. For
                // example, two ImageNotFound results print "2 Images were not found".
                foreach (var pair in results.ToDictionaryOfList(r => r.Status))
                {
                    sb.AppendLine(pair.ToDisplayErrorString());
                }
            }

            return sb.ToString();
        }

        public static string ToDisplayErrorString(this ImageFailedStatus status)
        {
            switch (status)
            {
                case ImageFailedStatus.UnknownError: return "Unknown error";
                case ImageFailedStatus.ImageNotFound: return "Image not found";
                case ImageFailedStatus.ImageNotReadable: return "Image is not readable";
                case ImageFailedStatus.PathNotSupported: return "Image is from folder that is not supported";

                default:
                    throw new NotSupportedException("Status value is not supported");
            }
        }

        public static string ToDisplayErrorString(this KeyValuePair<ImageFailedStatus, List<FailedPreviewResult>> pair)
        {
            var status = pair.Key;
            var count = pair.Value.Count;

            // A single occurrence reuses the singular text with no count in front.
            if (count == 1)
                return status.ToDisplayErrorString();

            string text = null;

            switch (pair.Key)
            {
                case ImageFailedStatus.UnknownError: text = "with Unknown error"; break;
                case ImageFailedStatus.ImageNotFound: text = "Images were not found"; break;
                case ImageFailedStatus.ImageNotReadable: text = "Images are not readable"; break;
                case ImageFailedStatus.PathNotSupported: text = "Images are from folders that are not supported"; break;

                default:
                    throw new NotSupportedException("Status value is not supported");
            }

            // Puts the count in front of the text, so 2 UnknownError results read "2 with Unknown
            // error".
            return $"{count} {text}";
        }
    }
}
