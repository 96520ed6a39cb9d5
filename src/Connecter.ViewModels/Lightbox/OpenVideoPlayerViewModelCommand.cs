/*
 * Lightbox command that plays the current item or file in the video player. It works the same way
 * as the model visualizer command. Items and files are passed to the presenter service, files are
 * judged by extension only, and web product or other contexts are unsupported and ignored.
 */
using Connecter.Components.VideoPlayer;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Lightbox
{
    internal class OpenVideoPlayerViewModelCommand : LightboxItemsCommandBase
    {
        private readonly IVideoPlayerPresenterService mVideoPlayerPresenter;
        public OpenVideoPlayerViewModelCommand(LightboxViewModel lightboxViewModel, IVideoPlayerPresenterService videoPlayerPresenter) 
            : base("Play Video", IconConfigurations.OpenVideoPlayer, lightboxViewModel)
        {
            this.mVideoPlayerPresenter = videoPlayerPresenter;
        }

        protected override void ExecuteCommand()
        {
            // The context is read again here rather than taken from SupportsContext, so it
            // reflects the lightbox state when the command runs.
            switch (mLightboxViewModel.Context.Type)
            {
                case LightboxContextType.Item:
                    this.mVideoPlayerPresenter.PlayVideo(mLightboxViewModel.Context.Item);
                    break;
                case LightboxContextType.File:
                    this.mVideoPlayerPresenter.PlayVideo(mLightboxViewModel.Context.FileData.FilePath);
                    break;
                case LightboxContextType.WebProduct:
                default:
                    break;
            }
        }

        protected override bool SupportsContext(LightboxContext context)
        {
            switch (context.Type)
            {
                case LightboxContextType.Item:
                    return mVideoPlayerPresenter.CanPlayVideo(context.Item);
                case LightboxContextType.File:
                    // Only the extension is checked, so any file whose extension the presenter
                    // accepts is offered.
                    return mVideoPlayerPresenter.CanPlayVideo(context.FileData.FilePath.FileExtension);
                case LightboxContextType.WebProduct:
                default:
                    return false;
            }
        }
    }
}
