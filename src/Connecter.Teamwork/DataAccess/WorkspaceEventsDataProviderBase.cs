/*
 * The base provider for the workspace events table. It reads stored events in ID order as
 * WorkspaceEventEntry values and writes new events as serialized rows. Events added through one
 * provider instance share its transaction GUID. Subclasses supply the originator ID and name that
 * are written, and build the originator from a stored row when reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.DataAccess
{
    internal abstract class WorkspaceEventsDataProviderBase : CommonDataProviderBase<WorkspaceEventEntryEntity>, IWorkspaceEventsDataProvider
    {
        /// <summary>
        /// This is fixed per provider instance, so every event added through the instance is
        /// stamped with the same GUID.
        /// </summary>
        private readonly Guid mTransactionGuid = GuidGenerator.NewGuid();

        protected WorkspaceEventsDataProviderBase()
            :base(TargetResources.WorkspaceEvents)
        {}

        /// <summary>
        /// On an empty table FirstOrDefault returns 0.
        /// </summary>
        public long GetLastEventID()
        {
            var result = DatabaseContext
                            .Database
                            .SqlQuery<long>("SELECT ID FROM workspaceevents ORDER BY ID DESC LIMIT 1").AsEnumerable();

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Example: with fromEventID 10 and maxResultsCount 5, the result is the first five rows
        /// with ID of 10 or more, in ascending ID order. A count of zero or less means no limit.
        /// The query reads QueryableSet directly, so pending adds are not included.
        /// </summary>
        public IEnumerable<WorkspaceEventEntry> GetEvents(long fromEventID, int maxResultsCount)
        {
            IQueryable<WorkspaceEventEntryEntity> result = QueryableSet.OrderBy(e => e.ID).Where(e => e.ID >= fromEventID);

            if (maxResultsCount > 0)
            {
                result = result.Take(maxResultsCount);
            }

            // ToArray loads the rows first, so deserialization and construction run in memory
            // rather than in the LINQ to Entities query. A null transaction GUID becomes
            // Guid.Empty.
            return result.ToArray()
                         .Select(e => new WorkspaceEventEntry(e.ID,
                                                              this.CreateOriginator(e),
                                                              e.TransactionGuid.HasValue ? e.TransactionGuid.Value : Guid.Empty,
                                                              e.Timestamp,
                                                              WorkspaceEventsSerializer.DeserializeFromBytes(e.Event)))
                         .ToArray();
        }

        public IEnumerable<WorkspaceEventEntry> GetEvents(DateTime fromDate, int maxResultsCount = 0)
        {
            // This works like the ID overload, but filters on Timestamp while still ordering by
            // ID.
            IQueryable<WorkspaceEventEntryEntity> result = QueryableSet.OrderBy(e => e.ID).Where(e => e.Timestamp >= fromDate);

            if (maxResultsCount > 0)
            {
                result = result.Take(maxResultsCount);
            }

            return result.ToArray()
                         .Select(e => new WorkspaceEventEntry(e.ID,
                                                              this.CreateOriginator(e),
                                                              e.TransactionGuid.HasValue ? e.TransactionGuid.Value : Guid.Empty,
                                                              e.Timestamp,
                                                              WorkspaceEventsSerializer.DeserializeFromBytes(e.Event)))
                         .ToArray();
        }

        /// <summary>
        /// When the access data turns off event saving, nothing is queued.
        /// </summary>
        public void Add(IEnumerable<IWorkspaceEvent> events)
        {
            if (!TeamworkAccessData.SaveEvents)
            {
                return;
            }

            foreach (IWorkspaceEvent eventModel in events)
            {
                // Timestamps are in UTC.
                var entity = new WorkspaceEventEntryEntity()
                {
                    OriginatorID = GetOriginatorID(), OriginatorName = GetOriginatorName(), Timestamp = DateTime.UtcNow, TransactionGuid = mTransactionGuid, Event = WorkspaceEventsSerializer.SerializeToBytes(eventModel)
                };

                // The base Add tracks the entity as pending, so these events appear in merged
                // reads before they are saved.
                Add(entity);
            }
        }

        protected abstract string GetOriginatorID();

        protected abstract string GetOriginatorName();

        protected abstract WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntity entry);
    }
}
