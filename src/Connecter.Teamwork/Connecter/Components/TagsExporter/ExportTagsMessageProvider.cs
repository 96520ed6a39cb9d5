/*
 * Builds the text shown for an export from a status object: a fixed finished message and a
 * progress message, both ending with the elapsed time.
 */
namespace Connecter.Components.TagsExporter
{
    static class ExportTagsMessageProvider
    {
        public static string GetFinishedMessage(IExportTagsActionProcessingStatus status)
        {
            return string.Format("DONE!\n\nProcessing time: {0}", FormatProcessingTime(status));
        }
        public static string GetProcessingStatusMessage(IExportTagsActionProcessingStatus status)
        {
            // With no tagged files the files line is left out, e.g. 3 of 5 tags gives only the
            // tags line and the time line.
            if (status.AllItemsCount == 0)
            {
                return string.Format("Processed {0} from {1} tags\n\nProcessing time: {2}",
                    status.CurrentTagsCount, status.AllTagsCount, FormatProcessingTime(status));
            }

            return string.Format("Processed {0} from {1} tags\n\nProcessed {2} files from {3}\n\nProcessing time: {4}",
                status.CurrentTagsCount, status.AllTagsCount, status.CurrentItemsCount, status.AllItemsCount, FormatProcessingTime(status));
        }

        static string FormatProcessingTime(IExportTagsActionProcessingStatus status)
        {
            // Hours, minutes and seconds of the elapsed span, e.g. 65 seconds shows as 00:01:05.
            return status.ProcessingTime.ToString(@"hh\:mm\:ss");
        }
    }
}
