using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.VideoPlayer
{
    /// <summary>
    /// Convenience overloads that take an item or a path and run playback through the presenter's
    /// dispatcher.
    /// </summary>
    public static class IVideoPlayerPresenterServiceExtensions
    {
        #region Methods

        /// <summary>
        /// Checks if the given item can be played.
        /// </summary>
        public static bool CanPlayVideo ( this IVideoPlayerPresenterService presenter, IBaseItem item )
        {
            // A null item throws here. The check depends only on the item's extension, not on the
            // file's content.
            return presenter.CanPlayVideo( item.Extension );
        }

        /// <summary>
        /// Checks if the given item can be played.
        /// </summary>
        public static bool CanPlayAudio ( this IVideoPlayerPresenterService presenter, IBaseItem item )
        {
            return presenter.CanPlayAudio( item.Extension );
        }

        /// <summary>
        /// Attempts to play the video that is related to the item parameter.
        /// </summary>
        /// <param name="item">Item for which we wish to load and display the related video.</param>
        public static Task PlayVideoAsync ( this IVideoPlayerPresenterService presenter, IBaseItem item )
        {
            // The returned task completes once the queued work has run at Normal priority on the
            // presenter's dispatcher. Exceptions from PlayVideo surface through that task.
            return presenter.SendWorkAsync( () =>
            {
                presenter.PlayVideo( item );
            }, DispatcherPriority.Normal );
        }

        /// <summary>
        /// Attempts to play the video that is related to the item parameter.
        /// </summary>
        /// <param name="filePath">Path of the file for which we wish to load and display the related video.</param>
        public static Task PlayVideoAsync ( this IVideoPlayerPresenterService presenter, FilePath filePath )
        {
            return presenter.SendWorkAsync( () =>
            {
                presenter.PlayVideo( filePath );
            }, DispatcherPriority.Normal );
        }

        /// <summary>
        /// Attempts to play the audio that is related to the item parameter.
        /// </summary>
        /// <param name="item">Item for which we wish to load and display the related audio.</param>
        public static Task PlayAudioAsync ( this IVideoPlayerPresenterService presenter, IBaseItem item )
        {
            return presenter.SendWorkAsync( () =>
            {
                // Unlike the video item overload, only the item's file path is handed on, so audio
                // playback gets no other item data.
                presenter.PlayAudio( item.FilePath );
            }, DispatcherPriority.Normal );
        }

        /// <summary>
        /// Attempts to play the audio that is related to the item parameter.
        /// </summary>
        /// <param name="filePath">Path of the file for which we wish to load and display the related audio.</param>
        public static Task PlayAudioAsync ( this IVideoPlayerPresenterService presenter, FilePath filePath )
        {
            return presenter.SendWorkAsync( () =>
            {
                presenter.PlayAudio( filePath );
            }, DispatcherPriority.Normal );
        }

        /// <summary>
        /// Attempts to play the video that is related to the item parameter, and shows a
        /// play icon to the user in case the video can be played.
        /// </summary>
        /// <param name="item">Item for which we wish to load and display the related video.</param>
        public static Task PlayVideoWithFeedbackAsync ( this IVideoPlayerPresenterService presenter, IBaseItem item )
        {
            return presenter.SendWorkAsync( () =>
            {
                // Runs on the dispatcher like the other playback calls, because this call also
                // shows UI feedback.
                presenter.PlayVideoWithFeedback( item );
            }, DispatcherPriority.Normal );
        }

        #endregion
    }
}
