/*
 * Pairs an item with the outcome of reading its image file information: a ReadFileContentStatus
 * and, on success, an ImageInfo. The two factories cover the success case and the not-on-disk
 * case, and any other status goes through the public constructor.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public class GetItemImageFileInfoResult
    {
        /// <summary>
        /// ImageFileInfo stays null here, so check IsSuccessful before reading it.
        /// </summary>
        public static GetItemImageFileInfoResult ContentNotAvailableOnDisk(IBaseItem item)
        {
            return 
                new GetItemImageFileInfoResult(
                    item, status: ReadFileContentStatus.ContentNotAvailableOnDisk, imageFileInfo: null);
        }

        public static GetItemImageFileInfoResult Successful(IBaseItem item, ImageInfo imageFileInfo)
        {
            return new GetItemImageFileInfoResult(item, ReadFileContentStatus.Successful, imageFileInfo);
        }

        public bool IsSuccessful { get { return Status == ReadFileContentStatus.Successful; } }

        /// <summary>
        /// Any status other than Successful counts as failed, ContentNotAvailableOnDisk included.
        /// </summary>
        public bool HasFailed { get { return !IsSuccessful; } }

        public IBaseItem Item { get; private set; }

        public ReadFileContentStatus Status { get; private set; }

        public ImageInfo ImageFileInfo { get; private set; }

        public GetItemImageFileInfoResult(IBaseItem item, ReadFileContentStatus status, ImageInfo imageFileInfo)
        {
            Item = item;
            Status = status;
            ImageFileInfo = imageFileInfo;
        }
    }
}
