/*
 * A bindable image differences viewer, initialized from a multiple-files content source, that
 * reports its fullscreen state.
 */
using System.ComponentModel;
using Connecter.Model;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    public interface IImageDifferencesViewerViewModel : INotifyPropertyChanged
    {
        bool IsInFullscreen { get; }

        void Initialize(MultipleFilesContentSource source);
    }
}
