/*
 * Multi-image viewer contract that raises property-change notifications, reports fullscreen state,
 * and is initialized from a multiple-files source with a minimum image count.
 */
using System.ComponentModel;

using Connecter.Model;

namespace Connecter.ViewModels.MultiImageViewer
{
  public interface IMultiImageViewerViewModel : INotifyPropertyChanged
  {
    bool              IsInFullscreen        { get; }

    void              Initialize            (MultipleFilesContentSource source, int minImagesCount);
  }
}
