/*
 * Holds one comment: its id, author, time and text. Only the text can be changed after
 * construction, and ToString returns it.
 */
using System;

namespace Connecter.Model.BusinessObjects
{
    public class Comment : IComment
    {
        public Guid Guid { get; private set; }
        public VersionPublisher Author { get; private set; }
        public DateTime Timestamp { get; private set; }
        public string Text { get; set; }

        public Comment(Guid guid, VersionPublisher author, DateTime timestamp, string text)
        {
            Guid = guid;
            Author = author;
            Timestamp = timestamp;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
