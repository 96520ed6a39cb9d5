/*
 * Contract for playing audio and video from items or file paths, with a check per extension; only
 * items get the PlayVideoWithFeedback variant.
 */
namespace Connecter.Components.VideoPlayer
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public interface IVideoPlayerPresenterService : IPreviewToolPresenterService
    {
        bool CanPlayAudio(FileExtension extension);

        bool CanPlayVideo(FileExtension extension);

        void PlayVideo(IBaseItem item);

        void PlayAudio(IBaseItem item);

        void PlayVideo(FilePath filePath);

        void PlayAudio(FilePath filePath);

        void PlayVideoWithFeedback(IBaseItem item);
    }
}
