/*
 * Reports the outcome of loading item previews as an overall status paired with a native preview
 * status. The constructor is private, so only the three shared instances exist, and callers can
 * compare against them by reference or read the two statuses.
 */
namespace Connecter.Model
{
    public class LoadItemPreviewsResult
    {
        public static readonly LoadItemPreviewsResult Successful = new LoadItemPreviewsResult(LoadItemPreviewsStatus.Successful, LoadNativePreviewStatus.Successful);
        public static readonly LoadItemPreviewsResult AlreadyLoaded = new LoadItemPreviewsResult(LoadItemPreviewsStatus.AlreadyLoaded, LoadNativePreviewStatus.AlreadyLoaded);
        /// <summary>
        /// This is the only instance where the two statuses differ, marking an initialisation
        /// failure because the file content is not on disk.
        /// </summary>
        public static readonly LoadItemPreviewsResult FailedForNativePreviewWithFileContentNotAvailableOnDisk
            = new LoadItemPreviewsResult(LoadItemPreviewsStatus.InitializingNativePreviewFailed, LoadNativePreviewStatus.FileContentNotAvailableOnDisk);

        public LoadItemPreviewsStatus Status { get; private set; }
        public LoadNativePreviewStatus NativePreviewStatus { get; private set; }

        private LoadItemPreviewsResult(LoadItemPreviewsStatus status, LoadNativePreviewStatus nativePreviewStatus)
        {
            Status = status;
            NativePreviewStatus = nativePreviewStatus;
        }
    }
}
