/*
 * Feedback context that pins a comment to a position in a video, with an extension that reads that
 * position from an IFeedbackContext.
 */
using System;
using sybelio;

namespace Connecter.Components.Feedback
{
    public class VideoFrameFeedbackContext : FeedbackContextBase
    {
        public static VideoFrameFeedbackContext Entity(TimeSpan timestamp)
        {
            return Create(timestamp, FeedbackContextSource.Entity);
        }

        public static VideoFrameFeedbackContext Create(TimeSpan timestamp, FeedbackContextSource contextSource)
        {
            return new VideoFrameFeedbackContext(0, GuidGenerator.NewGuid(), timestamp, contextSource);
        }

        public override FeedbackContextType Type
        {
            get { return FeedbackContextType.VideoFrame; }
        }
        /// <summary>
        /// Position within the video as a TimeSpan.
        /// </summary>
        public TimeSpan Timestamp { get; private set; }

        public VideoFrameFeedbackContext(long id, Guid guid, TimeSpan timestamp, FeedbackContextSource contextSource)
            : base(id, guid, contextSource)
        {
            Timestamp = timestamp;
        }
    }

    public static class IFeedbackContextExtensions
    {
        /// <summary>
        /// Casts without checking: a context of another type throws InvalidCastException, and a
        /// null context throws NullReferenceException.
        /// </summary>
        public static TimeSpan VideoFrameTimestamp(this IFeedbackContext feedbackContext)
        {
            return ((VideoFrameFeedbackContext)feedbackContext).Timestamp;
        }
    }
}
