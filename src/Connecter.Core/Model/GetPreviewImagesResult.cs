using System.Windows.Media.Imaging;

namespace Connecter.Model
{
  /// <summary>
  /// Result of an attempt to read a bitmap from a file.
  /// </summary>
  public class GetPreviewImagesResult
  {
    /// <summary>
    /// File cannot be read for some reason, like not supported.
    /// Also used for cases when file had zero width or height.
    /// </summary>
    public static readonly GetPreviewImagesResult Missing 
      = new GetPreviewImagesResult(null, null);
      
    /// <summary>
    /// File content read succesfully.
    /// </summary>
    /// <param name="thumbnail">Thumbnail image.</param>
    /// <param name="fullSizeImage">Full size image.</param>
    /// <returns></returns>
    public static GetPreviewImagesResult Successful(BitmapSource thumbnail, BitmapSource fullSizeImage)
    {
      return new GetPreviewImagesResult(thumbnail, fullSizeImage);
    }


    /// <summary>
    /// Counts as missing only when both images are null, so a result with just one image is not
    /// missing.
    /// </summary>
    public bool IsImageMissing
    {
      get
      {
        return ThumbnailImage == null && FullSizeImage == null;
      }
    }

    public BitmapSource ThumbnailImage { get; private set; }
    public BitmapSource FullSizeImage { get; private set; }

    /// <summary>
    /// Private constructor, so results come only from Missing or Successful.
    /// </summary>
    private GetPreviewImagesResult(BitmapSource thumbnailImage, BitmapSource fullSizeImage)
    {
      ThumbnailImage = thumbnailImage;
      FullSizeImage = fullSizeImage;
    }
  }
}
