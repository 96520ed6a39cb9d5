/*
 * Groups a FileMetadataType with its attributes; ToString returns only the type's Name and leaves
 * the attributes out.
 */
using System.Collections.Generic;

namespace Connecter.Model
{
  /// <summary>
  /// Represents metadata for a file.
  /// </summary>
  public class FileMetadata
  {
    public FileMetadataType Type { get; private set; }

    public IEnumerable<MetadataAttribute> Attributes { get; private set; }

    public FileMetadata(FileMetadataType type, IEnumerable<MetadataAttribute> attributes)
    {
      Type = type;
      Attributes = attributes;
    }

    public override string ToString()
    {
      return Type.Name;
    }
  }
}
