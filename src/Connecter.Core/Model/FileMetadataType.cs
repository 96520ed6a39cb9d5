using System;
using sybelio;

namespace Connecter.Model
{
  /// <summary>
  /// Type of file metadata.
  /// </summary>
  public class FileMetadataType : ValueObject<FileMetadataType>
  {
    /// <summary>
    /// Exchangeable image file format.
    /// </summary>
    public static readonly FileMetadataType EXIF = new FileMetadataType("EXIF");

    /// <summary>
    /// International Press Telecommunications Council.
    /// </summary>
    public static readonly FileMetadataType IPTC = new FileMetadataType("IPTC");

    /// <summary>
    /// Extensible Metadata Platform.
    /// </summary>
    public static readonly FileMetadataType XMP = new FileMetadataType("XMP");

    /// <summary>
    /// JPEG File Interchange Format / JPEG File Interchange Format Extension.
    /// </summary>
    public static readonly FileMetadataType JFIF = new FileMetadataType("JFIF/JFXX");

    /// <summary>
    /// ICC profile.
    /// </summary>
    public static readonly FileMetadataType ICC = new FileMetadataType("ICC profile");

    /// <summary>
    /// PSD (Photoshop Document).
    /// </summary>
    public static readonly FileMetadataType PSD = new FileMetadataType("PSD");

    /// <summary>
    /// WebP image.
    /// </summary>
    public static readonly FileMetadataType WebP = new FileMetadataType("WebP");

    /// <summary>
    /// Netpbm (PPM, PBM, PGM).
    /// </summary>
    public static readonly FileMetadataType Netpbm = new FileMetadataType("Netpbm");

    /// <summary>
    /// PNG (Portable Network Graphics) image.
    /// </summary>
    public static readonly FileMetadataType PNG = new FileMetadataType("PNG");

    /// <summary>
    /// BMP image.
    /// </summary>
    public static readonly FileMetadataType BMP = new FileMetadataType("BMP");

    /// <summary>
    /// GIF image.
    /// </summary>
    public static readonly FileMetadataType GIF = new FileMetadataType("GIF");

    /// <summary>
    /// ICO image.
    /// </summary>
    public static readonly FileMetadataType ICO = new FileMetadataType("ICO");

    /// <summary>
    /// PCX image.
    /// </summary>
    public static readonly FileMetadataType PCX = new FileMetadataType("PCX");

    /// <summary>
    /// Name is the display text and also the identity used for equality.
    /// </summary>
    public string Name { get; private set; }

    public FileMetadataType(string name)
    {
      Name = name;
    }


    /// <summary>
    /// Names compare case-insensitively, so "exif" equals EXIF.
    /// </summary>
    protected override bool EqualsCore(FileMetadataType other)
    {
      return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    protected override int GetHashCodeCore()
    {
      // The hash lowercases the name so values that compare equal ignoring case also hash alike.
      return Name.ToLower().GetHashCode();
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
