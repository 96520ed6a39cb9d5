/*
 * Immutable result of reading image file info: it pairs a file path with a read status and, on
 * success, the ImageInfo, with one factory for success and one for content not on disk.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public class GetImageFileInfoResult
    {
        /// <summary>
        /// Only the Successful status counts as success, so every other status, including
        /// ContentNotAvailableOnDisk, makes HasFailed true.
        /// </summary>
        public bool             IsSuccessful => Status == ReadFileContentStatus.Successful;
        public bool             HasFailed => !IsSuccessful;
        public FilePath         FilePath { get; private set; }
        public ReadFileContentStatus Status { get; private set; }
        public ImageInfo        ImageInfo { get; private set; }

        public static GetImageFileInfoResult ContentNotAvailableOnDisk(FilePath filePath)
        {
            // ImageInfo is null here, so callers must check IsSuccessful before reading it.
            return new GetImageFileInfoResult(filePath, ReadFileContentStatus.ContentNotAvailableOnDisk, null);
        }

        public static GetImageFileInfoResult Successful(FilePath filePath, ImageInfo imageFileInfo)
        {
            return new GetImageFileInfoResult(filePath, ReadFileContentStatus.Successful, imageFileInfo);
        }

        public GetImageFileInfoResult(FilePath filePath, ReadFileContentStatus status, ImageInfo imageFileInfo)
        {
            FilePath = filePath;
            Status = status;
            ImageInfo = imageFileInfo;
        }
    }
}
