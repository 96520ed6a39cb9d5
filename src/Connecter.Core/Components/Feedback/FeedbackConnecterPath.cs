/*
 * Links a feedback comment to a path message and defines when two such links count as equal.
 */
using System;
using Connecter.Components.InterUserMessaging;

namespace Connecter.Components.Feedback
{
    public class FeedbackConnecterPath : IEquatable<FeedbackConnecterPath>
    {
        public static FeedbackConnecterPath Create(IConnecterPathMessage connecterPathMessage)
        {
            return new FeedbackConnecterPath(0, connecterPathMessage);
        }

        public long ID { get; private set; }
        public IConnecterPathMessage ConnecterPathMessage { get; private set; }

        public FeedbackConnecterPath(long id, IConnecterPathMessage connecterPathMessage)
        {
            ID = id;
            ConnecterPathMessage = connecterPathMessage;
        }

        /// <summary>
        /// When both IDs are 0 the messages decide; otherwise only the IDs do. So ID 0 against ID 5
        /// is unequal even with equal messages, while IDs 5 and 5 are equal even with different
        /// messages.
        /// </summary>
        public bool Equals(FeedbackConnecterPath other)
        {
            if (other == null)
            {
                return false;
            }
            if (ID == 0 && other.ID == 0)
            {
                return ConnecterPathMessage.Equals(other.ConnecterPathMessage);
            }
            return ID == other.ID;
        }

        /// <summary>
        /// Anything that is not a FeedbackConnecterPath, null included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FeedbackConnecterPath && Equals((FeedbackConnecterPath)obj);
        }
    }
}
