/*
 * Enforces a time window for editing a comment, measured from its Timestamp.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.BusinessObjects
{
        public static class ICommentExtensions
        {
                public static DateTime GetUpdateTimeLimit(this IComment comment, TimeSpan parameterUpdateTimespan)
                {
                        // For a Timestamp of 10:00 and a span of 15 minutes, the limit is 10:15.
                        return comment.Timestamp + parameterUpdateTimespan;
                }
                public static TimeSpan GetRemainingUpdatePeriod(this IComment comment, TimeSpan parameterUpdateTimespan)
                {
                        // At 10:05 this returns 10 minutes. After the limit it turns negative. The
                        // current time is UtcNow, so Timestamp needs to be in UTC.
                        return comment.GetUpdateTimeLimit(parameterUpdateTimespan) - DateTime.UtcNow;
                }
                public static bool CanUpdate(this IComment comment, VersionPublisher publisher, TimeSpan parameterUpdateTimespan)
                {
                        // Both conditions must hold: the publisher has the author's Guid, and the
                        // limit is still strictly in the future.
                        return publisher.Guid == comment.Author.Guid && comment.GetUpdateTimeLimit(parameterUpdateTimespan) > DateTime.UtcNow;
                }
        }
}
