/*
 * A comment on a version, recording its publisher, its text, the UTC time of creation and a new
 * Guid taken from GuidGenerator.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model.BusinessObjects
{
    public class VersionCommentEntity : WorkspaceEntityBase
    {
        public VersionEntity Version { get; private set; }

        public long ID { get; private set; }

        public long VersionID { get; private set; }

        public Guid Guid { get; private set;  }

        public VersionPublisher Publisher { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string Text { get; set; }

        /// <summary>
        /// The parameterless constructor sets nothing; the public constructor sets the Version
        /// reference but leaves ID and VersionID at zero.
        /// </summary>
        private VersionCommentEntity() { }

        public VersionCommentEntity(VersionEntity version, VersionPublisher publisher, string text) : base()
        {
            this.Publisher = publisher;
            this.Text = text;
            // The time is recorded in UTC at construction and is never updated, even if Text
            // changes later.
            this.Timestamp = DateTime.UtcNow;
            this.Version = version;
            Guid = GuidGenerator.NewGuid();
        }
    }
}
