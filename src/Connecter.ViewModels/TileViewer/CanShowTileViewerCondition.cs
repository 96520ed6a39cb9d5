/*
 * Decides whether an item, file path or extension can be shown in the tile viewer. Each overload
 * reduces its argument to a file extension and asks the preview generator whether that image
 * format is supported. One shared instance is exported.
 */
using System.ComponentModel.Composition;
using Connecter.Components.TileViewer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.TileViewer
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(ICanShowTileViewerCondition))]
  class CanShowTileViewerCondition : ICanShowTileViewerCondition
  {
    private readonly IPreviewsGenerator mPreviewsGenerator;

    [ImportingConstructor]
    public CanShowTileViewerCondition(IPreviewsGenerator previewsGenerator)
    {
      mPreviewsGenerator = previewsGenerator;
    }

    public bool CanShow(IBaseItem item)
    {
      // A null item throws NullReferenceException here, because its FilePath is read directly.
      return CanShow(item.FilePath);
    }

    public bool CanShow(FilePath filePath)
    {
      return mPreviewsGenerator.IsImageFormatSupported(filePath.FileExtension);
    }

    public bool CanShow(FileExtension fileExtension)
    {
      return mPreviewsGenerator.IsImageFormatSupported(fileExtension);
    }
  }
}
