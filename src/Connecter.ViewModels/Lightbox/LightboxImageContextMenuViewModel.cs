/*
 * Context menu for the main lightbox image. It is shown only when the lightbox context is a file,
 * and it points the common file commands at that file's full path.
 */
using Connecter.ViewModels;
using Connecter.ViewModels.Lightbox;

namespace Connecter.ViewModels.Lightbox
{
    internal class LightboxImageContextMenuViewModel : LightboxContextMenuViewModelBase
    {
        private readonly LightboxViewModel mLightboxViewModel;

        public LightboxImageContextMenuViewModel(LightboxViewModel lightboxViewModel) : base(lightboxViewModel.Dispatcher)
        {
            this.mLightboxViewModel = lightboxViewModel;
            // Set once at construction from the context type of that moment.
            this.CanShowContextMenu = mLightboxViewModel.Context.Type == LightboxContextType.File;
        }

        protected override string GetPreviewFullPath()
        {
            if (this.mLightboxViewModel.Context.Type == LightboxContextType.File)
                return this.mLightboxViewModel.Context.FileData.FilePath.FullPath;
            // Non-file contexts yield an empty string as the path.
            return string.Empty;
        }
    }
}
