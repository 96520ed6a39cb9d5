/*
 * Result of asking the operating system for a preview image: either Successful with a bitmap or
 * Failed with a status and a null Image.
 */
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public class GetPreviewFromOSResult
    {
        public static GetPreviewFromOSResult Successful(BitmapSource image)
        {
            return new GetPreviewFromOSResult(image, GetPreviewFromOSStatus.Successful);
        }

        public static GetPreviewFromOSResult Failed(GetPreviewFromOSStatus status)
        {
            // Failed does not reject GetPreviewFromOSStatus.Successful; the status is stored as
            // given.
            return new GetPreviewFromOSResult(null, status);
        }

        public BitmapSource Image { get; private set; }

        public GetPreviewFromOSStatus Status { get; private set; }

        private GetPreviewFromOSResult(BitmapSource image, GetPreviewFromOSStatus status)
        {
            this.Image = image;
            this.Status = status;
        }
    }
}
