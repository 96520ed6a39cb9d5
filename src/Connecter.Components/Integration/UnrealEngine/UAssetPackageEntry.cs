/*
 * Describes one entry of an asset package as a file name plus a relative path. The empty
 * constructor allows the properties to be set after creation, and ToString returns the relative
 * path.
 */
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
  internal class UAssetPackageEntry : IUAssetsPackageEntry
  {
    public FileName FileName { get; set; }
    public string RelativeFilePath { get; set; }

    public UAssetPackageEntry()
    {
        
    }
      
    public UAssetPackageEntry(
      FileName fileName,
      string relativeFilePath)
    {
      FileName = fileName;
      RelativeFilePath = relativeFilePath;
    }

    public override string ToString()
    {
      return RelativeFilePath;
    }
  }
}
