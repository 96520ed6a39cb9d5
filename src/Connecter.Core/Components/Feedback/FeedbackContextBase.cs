/*
 * Holds the state every feedback context shares: a type from the subclass, an ID and Guid, and the
 * source that decides where the target file comes from.
 */
using System;
using Newtonsoft.Json;

namespace Connecter.Components.Feedback
{
    public abstract class FeedbackContextBase : IFeedbackContext
    {
        public abstract FeedbackContextType Type { get; }
        /// <summary>
        /// ID and Guid are left out of JSON, so a serialized context keeps only Type, ContextSource
        /// and subclass data.
        /// </summary>
        [JsonIgnore]
        public long ID { get; private set; }
        [JsonIgnore]
        public Guid Guid { get; private set; }
        public FeedbackContextSource ContextSource { get; private set; }

        public FeedbackContextBase(long id, Guid guid, FeedbackContextSource contextSource)
        {
            ID = id;
            Guid = guid;
            ContextSource = contextSource;
        }

        /// <summary>
        /// Replaces both identifiers together.
        /// </summary>
        public void InitializeID(long id, Guid guid)
        {
            ID = id;
            Guid = guid;
        }
    }
}
