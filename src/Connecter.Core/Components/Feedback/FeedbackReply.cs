/*
 * Plain reply object used outside storage. A reply made with just an author is new: ID 0, a fresh
 * guid, no connecter paths and the current UTC time, with text set later through UpdateText; the
 * full constructor and FromEntity rebuild a stored reply. An ID of 0 is what the comment update
 * treats as not yet stored, and InitializeID sets the real ID afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackReply
    {
        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public FeedbackAuthor Author { get; private set; }
        public string Text { get; private set; }

        public DateTime Timestamp { get; private set; }
        public IEnumerable<FeedbackConnecterPath> ConnecterPaths { get; private set; }

        protected FeedbackReply()
        {
        }

        public FeedbackReply(FeedbackAuthor author)
        {
            ID = 0; // not yet persisted
            Guid = GuidGenerator.NewGuid();
            Author = author;
            ConnecterPaths = Enumerable.Empty<FeedbackConnecterPath>();
            Timestamp = DateTime.UtcNow;
        }

        public FeedbackReply(long iD, System.Guid guid, FeedbackAuthor author, string text, System.DateTime timestamp, IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            ID = iD;
            Guid = guid;
            Author = author;
            Text = text;
            Timestamp = timestamp;
            ConnecterPaths = connecterPaths;
        }

        public void InitializeID(long id)
        {
            ID = id;
        }

        public void UpdateText(string text)
        {
            Text = text;
        }

        public void UpdateTimestamp(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public void UpdateConnecterPaths(IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            ConnecterPaths = connecterPaths;
        }

        public static FeedbackReply FromEntity(FeedbackReplyEntity e)
        {
            // ToArray deserializes every connecter path once here, rather than again on each
            // enumeration of ConnecterPaths.
            return new FeedbackReply(e.ID, e.Guid, e.Author, e.Text, e.Timestamp, e.ConnecterPaths.Select(p => p.GetConnecterPath()).ToArray());
        }

        public static FeedbackReply FromEntity(VersionFeedbackReplyEntity e)
        {
            // Same mapping for the version reply entity, which exposes the same members.
            return new FeedbackReply(e.ID, e.Guid, e.Author, e.Text, e.Timestamp, e.ConnecterPaths.Select(p => p.GetConnecterPath()).ToArray());
        }
    }
}
