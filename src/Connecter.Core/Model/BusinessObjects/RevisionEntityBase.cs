/*
 * Holds the properties shared by revision entities: identity, timestamp, publisher, content hash,
 * description and file name and size. All setters are protected, so only derived types set them.
 */
using System;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
    public abstract class RevisionEntityBase : WorkspaceEntityBase
    {
        #region - Properties -

        public long ID { get; protected set; }
        public Guid Guid { get; protected set; }
        public DateTime Timestamp { get; protected set; }
        public VersionPublisher Publisher { get; protected set; }

        public SHA256Hash Hash { get; protected set; }
        public String Description
        {
            get;
            protected set;
        }
        public String FileName { get; protected set; }
        public long FileSize { get; protected set; }

        #endregion
    }
}
