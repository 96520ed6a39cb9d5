/*
 * A stored workspace event row, with the event as serialized bytes and an optional transaction
 * GUID.
 */
using System;

namespace Connecter.Teamwork
{
    internal class WorkspaceEventEntryEntity
    {
        public long ID { get; set; }

        public string OriginatorID { get; set; }

        public string OriginatorName { get; set; }

        public Guid? TransactionGuid { get; set; }

        public DateTime Timestamp { get; set; }

        public byte[] Event { get; set; }
    }
}
