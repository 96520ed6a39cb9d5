/*
 * Holds the data for sync history: who synced (SyncerInfo), what was synced (TargetEntity, an
 * asset or tag by name), and when and for how long (SyncHistoryEntry). SyncHistoryEntry.ForAsset
 * builds the target and the timestamp itself. The IOperationInfo extensions work out an elapsed
 * time from an operation's optional start time. Every property is set only in its constructor.
 */
using System;
using sybelio;

namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public class DedicatedSyncerInfo
    {
        public string SyncerID { get; private set; }

        public DedicatedSyncerInfo(string syncerID)
        {
            SyncerID = syncerID;
        }
    }

    /// <summary>
    /// Two syncers are equal by ID alone, and the hash also uses the ID alone.
    /// </summary>
    public class SyncerInfo : ValueObject<SyncerInfo>
    {
        public string SyncerID { get; private set; }
        public string Username { get; private set; }
        public string MachineName { get; private set; }

        public SyncerInfo(string syncerID, string username, string machineName)
        {
            SyncerID = syncerID;
            Username = username;
            MachineName = machineName;
        }

        protected override bool EqualsCore(SyncerInfo other)
        {
            // The static string.Equals accepts null IDs, so two syncers that both have a null ID
            // count as equal.
            return string.Equals(SyncerID, other.SyncerID);
        }

        protected override int GetHashCodeCore()
        {
            // Only the ID is hashed, matching EqualsCore.
            return SyncerID.GetHashCode();
        }
    }

    public static class IOperationInfoExtensions
    {
        public static bool HasStartTime(this IOperationInfo info)
        {
            // The null test is what makes the cast in GetOperationDuration valid.
            return info.StartTime != null;
        }

        /// <summary>
        /// Time elapsed since start, measured against local clock; zero when no start time is
        /// known.
        /// </summary>
        public static TimeSpan GetOperationDuration(this IOperationInfo info)
        {
            TimeSpan duration = TimeSpan.Zero;
            if (info.HasStartTime())
            {
                // The result is the current local time minus the start. For example, a start of
                // 10:00 read at 10:05 gives five minutes.
                duration = DateTime.Now - (DateTime)info.StartTime;
            }

            return duration;
        }
    }


    public class TargetEntity
    {
        /// <summary>
        /// ForAsset and ForTag only fix the TargetEntityType. Either type can also be passed
        /// straight to the constructor.
        /// </summary>
        public static TargetEntity ForAsset(string name)
        {
            return new TargetEntity(TargetEntityType.Asset, name);
        }
        public static TargetEntity ForTag(string name)
        {
            return new TargetEntity(TargetEntityType.Tag, name);
        }

        public string Name { get; private set; }
        public TargetEntityType Type { get; private set; }
        
        public TargetEntity(TargetEntityType type, string name)
        {
            Type = type;
            Name = name;
        }
    }

    public class SyncHistoryEntry
    {
        /// <summary>
        /// The timestamp is taken in UTC when the entry is made.
        /// </summary>
        public static SyncHistoryEntry ForAsset(string name, TimeSpan? duration, SyncerInfo syncerInfo)
        {
            return new SyncHistoryEntry(TargetEntity.ForAsset(name), DateTime.UtcNow, duration, syncerInfo);
        }

        public DateTime Timestamp { get; private set; }
        public TimeSpan? Duration { get; private set; }
        public TargetEntity Entity { get; private set; }
        public SyncerInfo SyncerInfo { get; private set; }

        /// <summary>
        /// Unlike ForAsset, this constructor takes the timestamp as given and does not convert it
        /// to UTC. A null duration is stored as it is.
        /// </summary>
        public SyncHistoryEntry(TargetEntity entity, DateTime timestamp, TimeSpan? duration, SyncerInfo syncerInfo)
        {
            Entity = entity;
            Timestamp = timestamp;
            SyncerInfo = syncerInfo;
            Duration = duration;
        }
    }
}
