using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Connecter.Model
{
  public static class FileMetadataExtensions
  {
    /// <summary>
    /// Gets the width attribute from the provided file metadata.
    /// </summary>
    /// <param name="fileMetadata">The file metadata to extract the width attribute from.</param>
    /// <returns>
    /// Returns the width attribute or <see langword="null" />
    /// when the attribute does not exist.
    /// </returns>
    public static MetadataAttribute FindWidthAttribute(this FileMetadata fileMetadata)
    {
      // Returns the first width attribute; later duplicates are ignored.
      return fileMetadata.Attributes
        .FirstOrDefault(a => a.IsWidth());
    }

    /// <summary>
    /// Gets the height attribute from the provided file metadata.
    /// </summary>
    /// <param name="fileMetadata">The file metadata to extract the height attribute from.</param>
    /// <returns>
    /// Returns the height attribute or <see langword="null" />
    /// when the attribute does not exist.
    /// </returns>
    public static MetadataAttribute FindHeightAttribute(this FileMetadata fileMetadata)
    {
      return fileMetadata.Attributes
        .FirstOrDefault(a => a.IsHeight());
    }

    /// <summary>
    /// Gets the duration attribute from the provided file metadata.
    /// </summary>
    /// <param name="fileMetadata">The file metadata to extract the duration attribute from.</param>
    /// <returns>
    /// Returns the duration attribute or <see langword="null" />
    /// when the attribute does not exist.
    /// </returns>
    public static MetadataAttribute FindDurationAttribute(this FileMetadata fileMetadata)
    {
      return fileMetadata.Attributes
        .FirstOrDefault(a => a.IsDuration());
    }

    /// <summary>
    /// Attempts to determine the size of the file's content.
    /// </summary>
    /// <param name="fileMetadataList">The file metadata list to get the size from.</param>
    /// <param name="size">The size of the file's content.</param>
    /// <returns>
    /// Returns <see langword="true" /> if the size of the file's content was determined successfully.
    /// </returns>
    /// <remarks>
    /// Note that for image files, this is not necessarily the dimensions of the image.
    /// Image files may not be rectangular.
    /// </remarks>
    public static bool TryGetSize(this IEnumerable<FileMetadata> fileMetadataList, out Size size)
    {
      // Scans blocks in order and takes width and height from the same block, so a width in EXIF
      // is never paired with a height in XMP.
      foreach (var fileMetadata in fileMetadataList)
      {
        var width = fileMetadata.FindWidthAttribute();
        if (width != null)
        {
          var height = fileMetadata.FindHeightAttribute();
          if (height != null)
          {
            // Both values pass through pixel parsing; a "1920 px" width and "1080 px" height give
            // Size(1920, 1080).
            size = new Size(width.ValueAsDoubleFromPixels(), height.ValueAsDoubleFromPixels());
            return true;
          }
        }
      }

      // Size.Empty, not a zero size, marks failure; an empty list also ends here.
      size = Size.Empty;
      return false;
    }


    /// <summary>
    /// Gets the duration attribute from the provided file metadata list.
    /// </summary>
    /// <param name="fileMetadataList">The file metadata list to get the duration from.</param>
    /// <returns>
    /// Returns the duration attribute or <see langword="null" />
    /// when the attribute does not exist.
    /// </returns>
    public static MetadataAttribute FindDurationAttribute(this IEnumerable<FileMetadata> fileMetadataList)
    {
      // Searches every block's attributes in order and returns the first duration found anywhere.
      return fileMetadataList
        .SelectMany(m => m.Attributes)
        .FirstOrDefault(a => a.IsDuration());
    }
  }
}
