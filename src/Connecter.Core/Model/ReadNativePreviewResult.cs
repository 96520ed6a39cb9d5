/*
 * Reports the outcome of reading a file's native preview as a status plus thumbnail and full-size
 * bitmaps. The three non-success outcomes are shared instances with both bitmaps null.
 */
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
  public class ReadNativePreviewResult
  {
    public static readonly ReadNativePreviewResult Missing = new ReadNativePreviewResult(ReadNativePreviewStatus.Missing, null, null);
    public static readonly ReadNativePreviewResult NotAvailable = new ReadNativePreviewResult(ReadNativePreviewStatus.NotAvailable, null, null);
    public static readonly ReadNativePreviewResult FileContentNotAvailableOnDisk = new ReadNativePreviewResult(ReadNativePreviewStatus.FileContentNotAvailableOnDisk, null, null);

    /// <summary>
    /// Only Successful sets Status to Success; the bitmaps are stored without checks, so Success
    /// alone does not prove that either image is non-null.
    /// </summary>
    public static ReadNativePreviewResult Successful(BitmapSource thumbnail, BitmapSource fullSizePreview)
    {
      return new ReadNativePreviewResult(ReadNativePreviewStatus.Success, thumbnail, fullSizePreview);
    }

    public ReadNativePreviewStatus Status { get; private set; }

    public BitmapSource Thumbnail { get; private set; }

    public BitmapSource FullSizePreview { get; private set; }

    private ReadNativePreviewResult(ReadNativePreviewStatus status, BitmapSource thumbnail, BitmapSource fullSizePreview)
    {
      this.Status = status;
      this.Thumbnail = thumbnail;
      this.FullSizePreview = fullSizePreview;
    }
  }
}
