/*
 * Records one activity on an item version, with the event kept as serialized JSON text and tagged
 * with a type name. Create serializes an event object and builds the entity. DeserializeEvent
 * reads the text back into a concrete workspace event class chosen by EventType, and
 * CreateActivity wraps that result with the timestamp and the publisher's name. An activity can be
 * read back only if its EventType is one of the names DeserializeEvent recognizes.
 */
using System;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
    public class VersionActivityEntity
    {
        /// <summary>
        /// The event is serialized before construction, so the entity stores only the JSON string,
        /// never the object.
        /// </summary>
        public static VersionActivityEntity Create(VersionEntity version, VersionPublisher publisher, DateTime timestamp, string eventType, object evnt)
        {
            string eventSerialized = Connecter.JSONSerializer.Instance.SerializeToString(evnt);
            return new VersionActivityEntity(version, publisher, timestamp, eventType, eventSerialized);
        }

        public VersionEntity Version { get; private set; }
        public long ID { get; private set; }
        /// <summary>
        /// Neither constructor sets ID or VersionID; they keep their defaults until assigned
        /// elsewhere.
        /// </summary>
        public long VersionID { get; private set; }
        public Guid Guid { get; private set; }
        public VersionPublisher Publisher { get; private set; }
        public DateTime Timestamp { get; private set; }
        public string EventType { get; private set; }
        public string Event { get; private set; }

        /// <summary>
        /// Leaves every property at its default, including a null Publisher and Event.
        /// </summary>
        public VersionActivityEntity()
        {
        }

        public VersionActivityEntity(VersionEntity version, VersionPublisher publisher, DateTime timestamp, String eventType, string evnt)
        {
            Publisher = publisher;
            Timestamp = timestamp;
            Version   = version;
            // Each new activity gets a fresh Guid from GuidGenerator.
            Guid      = Connecter.GuidGenerator.NewGuid();
            EventType = eventType;
            Event     = evnt;
        }

        /// <summary>
        /// Matches EventType by exact, case-sensitive string comparison against eight known names.
        /// Each name selects the event class to deserialize into, and any other value throws
        /// NotSupportedException.
        /// </summary>
        public object DeserializeEvent()
        {
            if (EventType == "ItemVersionCommentAdded")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionCommentAddedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionStatusesChanged")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionStatusesChangedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionStatusRemoved")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionStatusRemovedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionVariantAdded")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionVariantAddedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionVariantRemoved")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionVariantRemovedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionFeedbackCommentAdded")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionFeedbackCommentAddedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionFeedbackCommentReplyAdded")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionFeedbackCommentReplyAddedWorkspaceEvent>(Event);
            }
            if (EventType == "ItemVersionFeedbackCommentStatusChanged")
            {
                return Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.ItemVersionFeedbackCommentStatusChangedWorkspaceEvent>(Event);
            }
            throw new NotSupportedException("Event type not supported");
        }

        public VersionActivity CreateActivity()
        {
            // Throws if Publisher is null or if EventType is unsupported, because the event is
            // deserialized on every call.
            return new VersionActivity(Timestamp, Publisher.Name, DeserializeEvent());
        }
    }
}
