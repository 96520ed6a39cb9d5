/*
 * Disposable contract for a full-size preview of an asset: it exposes names, loading state and the
 * loaded bitmap, starts loading on Start, reports failures through an event and reacts to file
 * system changes.
 */
using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;

namespace Connecter.ViewModels.PreviewsPanel.FullSizeTab
{
  internal interface IFullSizePreviewViewModel: IDisposable
  {
    IBaseItem Asset{get;}
    string AssetName { get; }
    string PreviewName { get; }
    bool IsLoading { get; }
    System.Windows.Media.Imaging.BitmapSource FullSizeImage { get; }
    FullSizePreviewState PreviewState { get; }
    event SingleValueArgsEventHandler<string> LoadingPreviewFailed;
    void Start();
    void HandleFileChangedInFS(FilePath filePath);
  }
}
