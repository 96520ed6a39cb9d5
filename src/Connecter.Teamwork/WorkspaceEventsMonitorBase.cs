using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using Connecter.Threading;
using Npgsql;

namespace Connecter.Teamwork
{
    internal abstract class WorkspaceEventsMonitorBase : BackgroundProcessBase
    {
        protected readonly ISettingsProvider mSettingsProvider;
        protected readonly IDbConnectionFactory mConnectionFactory;
        protected ImmutableArray<IWorkspaceEventsHandler> mHandlers;

        protected readonly string mOriginatorID;
        protected readonly string mOriginatorIDColumnName;
        protected readonly string mOriginatorNameColumnName;
        protected readonly string mWorkspaceEventsDatabaseConnectionString;
        private readonly AsyncLock mEventDispatchLock;

        public abstract void StartMonitoring();
        public abstract void StopMonitoring();

        protected abstract WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntityDetails eventDetails);

        protected WorkspaceEventsMonitorBase(IDbConnectionFactory connectionFactory,
            ISettingsProvider settingsProvider,
            IEnumerable<IWorkspaceEventsHandler> handlers,
            string originatorID,
            string originatorIDColumnName,
            string originatorNameColumnName,
            string workspaceEventsDatabaseConnectionString)
            : base ("Workspace Changes Monitor", "Monitors for changes in the workspace", BackgroundProcessStartupType.Automatic, 20)
        {
            mOriginatorID = originatorID;
            mOriginatorIDColumnName = originatorIDColumnName;
            mOriginatorNameColumnName = originatorNameColumnName;
            mWorkspaceEventsDatabaseConnectionString = workspaceEventsDatabaseConnectionString;
            mConnectionFactory = connectionFactory;
            mSettingsProvider = settingsProvider;
            mHandlers = handlers.ToImmutableArray();
            mEventDispatchLock = new AsyncLock();
        }

        public void Initialize()
        {
            foreach (var handler in mHandlers)
            {
                var initResult = handler.Initialize();
                if (initResult == WorkspaceEventsHandlerInitResult.Discard)
                {
                    // Reassigning the field inside the loop is allowed because foreach over an
                    // ImmutableArray walks the value that was read when the loop started. Handlers
                    // that defer are dropped from all later dispatch, including startup replay.
                    mHandlers = mHandlers.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Tries to retrieve events that were not handled in the past by the underlying event handlers and then try to dispatch them again.
        /// We do this because a certain handler can be updated in the later version and support handling certain events that it was not supporting
        /// at the time when the event was recorded. Also, if the app crashed previously, we have no
        /// way of knowing if all the events destined for the underlying handlers were handled correctly.
        /// This keeps track of only those events that the underlying handlers indicate were unhandled which
        /// they have to remove from the pending handlers when they actually handle the event.
        /// Pending events are only retrieved during app start.
        /// Important: Make sure to call this only after all event handlers have been set up and initialized.
        /// </summary>
        protected async Task TryDispatchUnobservedEventsAsync()
        {
            //Important: Since we're dispatching events based on lastSessionEventID that we manually keep track of, it is imperative
            //that we do not touch WorkspaceEvents table in any way during the app lifetime, we can do that only when the app starts
            //so that we can make sure we correctly manage lastSessionEventID.

            using (await mEventDispatchLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Any failure here is logged and swallowed, so startup continues without the
                // replay.
                try
                {
                    List<WorkspaceEventEntryEntityDetails> events = null;

                    // The mutexes below guard this whole startup pass. Live dispatch through
                    // DispatchEventsAsync waits until the replay finishes, so the saved ID and
                    // pending list are never written by two passes at once.
                    if (!mSettingsProvider.Exists(SettingsKeys.LastProccessedTeamworkEventID))
                    {
                        // The newest existing ID becomes the baseline. Events already in the table
                        // at first run are never delivered.
                        var id = GetLatestEventID();

                        //No last event id, so this is like a fresh app that has just got the monitoring going.
                        //So, just dispatch this id as the last id to avoid processing unnecessary events from earlier sessions.
                        mSettingsProvider.SetLongValue(SettingsKeys.LastProccessedTeamworkEventID, id == -1 ? 0L : id);
                        return;
                    }

                    // The zero default applies only if the stored value cannot be read, since its
                    // existence was checked above.
                    var lastSessionEventID = mSettingsProvider.TryGetLongValue(SettingsKeys.LastProccessedTeamworkEventID, 0L);

                    // A stored value of zero means no event ID was known when the baseline was
                    // taken, so nothing is replayed this session.
                    if (lastSessionEventID == 0) //First session only. Just establish a baseline.
                    {
                        return;
                    }

                    var pendingHandlersString = mSettingsProvider.TryGetStringValue(SettingsKeys.PendingWorkspaceEventHandlersIDs);
                    var pendingHandlersExist = string.IsNullOrEmpty(pendingHandlersString) == false;

                    if (!pendingHandlersExist)
                    {
                        events = GetLatestEvents(lastSessionEventID);
                    }
                    else
                    {
                        var pendingHandlerIDs = pendingHandlersString.ToStringArray(';').ToArray();
                        //If there exists zero pending handlers, this must mean that the previous app session crashed prematurely.
                        if (pendingHandlerIDs.Length == 0)
                        {
                            events = GetLatestEvents(lastSessionEventID);
                        }
                        else
                        {
                            //Since there exists pending handlers, we need to include the the event that was recorded in the last app session
                            //because we don't know which handlers failed to handle it. In the future, when the event happens again, handlers will know
                            //whether to process it again or may safely ignore it.
                            events = GetLatestEvents(lastSessionEventID - 1);

                            //Remove the event that the app recorded last time
                            var eventToRemove = events.FirstOrDefault(e => e.ID == lastSessionEventID);
                            // If the last recorded event is no longer in the table, the pending
                            // handlers get nothing. The remaining events still go to all handlers
                            // below.
                            if (eventToRemove != null)
                            {
                                events.Remove(eventToRemove);

                                // Only handlers that are still registered are matched. IDs of
                                // handlers removed in Initialize or no longer present are ignored.
                                var pendingHandlers = mHandlers.Where(h => pendingHandlerIDs.Contains(h.ID)).ToArray();
                                //Only previously registered but unhandled handlers get the last recorded event again
                                if (pendingHandlers.Any())
                                {
                                    //Use non locking dispatch call since we're already holding the lock.
                                    try
                                    {
                                        await DispatchEventsNonLockingAsync(events: new[] { eventToRemove }, //use the almost exact event that the app recorded last time, but dispatch it to pending handlers only
                                            handlers: pendingHandlers,
                                            onDispatch: (handler, d) => handler.HandleUnobservedEventAsync(d.Event))
                                            .ConfigureAwait(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "Error while dispatching unobserved event to pending handlers");
                                    }
                                }
                            }
                        }
                    }

                    //If there are still events that were missed...
                    if ((events.Any()))
                    {
                        //Send remaining missed events to all handlers
                        //use non locking dispatch call since we're already holding the lock.
                        try
                        {
                            await DispatchEventsNonLockingAsync(events: events, //Send remaining missed events to all handlers
                                handlers: mHandlers,
                                onDispatch: (handler, d) => handler.HandleUnobservedEventAsync(d.Event)).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error while dispatching unobserved events");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while processing unobserved events");
                }
            } //using
        }

        protected async Task DispatchEventsAsync(IEnumerable<WorkspaceEventEntryEntityDetails> events, IEnumerable<IWorkspaceEventsHandler> handlers, Func<IWorkspaceEventsHandler, WorkspaceEventData, Task> onDispatch)
        {
            using (await mEventDispatchLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var receivedEvents = await DispatchEventsNonLockingAsync(events, handlers, onDispatch).ConfigureAwait(false);
                // Events that failed to decode are not in receivedEvents, so the published domain
                // event lists only decoded events.
                await MessageBus.PublishEventAsync(new WorkspaceEventsReceivedDomainEvent(receivedEvents)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This method does not take the dispatch lock. Callers must already hold it, because it
        /// writes the saved ID and the pending list for every event.
        /// </summary>
        private async Task<IEnumerable<WorkspaceEventData>> DispatchEventsNonLockingAsync(IEnumerable<WorkspaceEventEntryEntityDetails> events, IEnumerable<IWorkspaceEventsHandler> handlers, Func<IWorkspaceEventsHandler, WorkspaceEventData, Task> onDispatch)
        {
            var receivedEvents = new List<WorkspaceEventData>();
            var pendingHandlerIDs = handlers.Select(h => h.ID).ToList();

            // Events are sorted by ID so that the saved last ID only ever moves forward within one
            // call.
            foreach (var e in events.OrderBy(m => m.ID))
            {
                // The ID is saved before the event is decoded or handed out, so after a crash the
                // next startup treats this event as the last one recorded. The pending list saved
                // on the next line is what lets startup tell which handlers still need it.
                mSettingsProvider.SetLongValue(SettingsKeys.LastProccessedTeamworkEventID, e.ID); //Save current id as last id
                mSettingsProvider.SetStringValue(SettingsKeys.PendingWorkspaceEventHandlersIDs, pendingHandlerIDs.ToString(';'));

                Connecter.IWorkspaceEvent workspaceEvent = null;
                try
                {
                    workspaceEvent = WorkspaceEventsSerializer.DeserializeFromBytes(e.EventData);
                }
                catch (Exception ex)
                {
                    // An empty list is saved so that startup does not replay an event that cannot
                    // be decoded. The saved ID still advances past it.
                    mSettingsProvider.SetStringValue(SettingsKeys.PendingWorkspaceEventHandlersIDs, string.Empty); //Save empty since there were no successful handlers
                    Log.Error(ex, "Error while deserializing event");
                    continue;
                }

                // CreateOriginator is called once per decoded event before any handler sees it.
                var eventData = new WorkspaceEventData(CreateOriginator(e), e.OriginatorID == mOriginatorID, workspaceEvent);
                receivedEvents.Add(eventData);

                foreach (var handler in handlers)
                {
                    //Always publish events that are not from this app (it's local originator is the same as this app's originator ID).
                    //But also publish events from this app only if handler is interested in it.
                    if (eventData.IsFromThisAppInstance && handler.SkipEventsFromThisAppInstance)
                    {
                        continue;
                    }

                    try
                    {
                        // One handler's exception does not stop later handlers or later events.
                        await onDispatch(handler, eventData).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while dispatching event {0} to handler {1}", workspaceEvent.GetType().Name, handler.ID);
                    }

                    // A handler is removed from the pending list even when its dispatch threw,
                    // because the catch above only logs. The saved list therefore tracks handlers
                    // that were reached, not handlers that succeeded.
                    pendingHandlerIDs.Remove(handler.ID);
                    // Saving after every handler keeps the stored list accurate at any point a
                    // crash could interrupt the loop. If every handler is reached, the stored
                    // string ends up empty.
                    mSettingsProvider.SetStringValue(SettingsKeys.PendingWorkspaceEventHandlersIDs, pendingHandlerIDs.ToString(';'));
                }
            }

            return receivedEvents;
        }

        //Do this only when the app starts
        protected long GetLatestEventID()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ID FROM WorkspaceEvents ORDER BY ID DESC LIMIT 1";
                    command.CommandType = CommandType.Text;

                    var id = command.ExecuteScalar();
                    // Npgsql returns null from ExecuteScalar when the table has no rows, and that
                    // case yields 0 here.
                    if (id != null)
                    {
                        return Convert.ToInt64(id);
                    }

                    // An empty table yields 0, which the startup pass stores as the baseline.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets all the events from the store starting at the given last known id
        /// </summary>
        protected List<WorkspaceEventEntryEntityDetails> GetLatestEvents(long lastKnownId)
        {
            var results = new List<WorkspaceEventEntryEntityDetails>();
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    try
                    {
                        command.CommandType = CommandType.Text;
                        // Only IDs strictly greater than lastKnownId are returned, in ascending
                        // order.
                        command.CommandText = $"SELECT * from WorkspaceEvents WHERE ID > {lastKnownId} ORDER BY ID ";

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var eventDetails = new WorkspaceEventEntryEntityDetails(
                                    id: Convert.ToInt32(reader["ID"]),
                                    originatorID: Convert.ToString(reader[mOriginatorIDColumnName]),
                                    eventData: (byte[])reader["Event"],
                                    originatorName: mOriginatorNameColumnName.IsNotNullOrEmpty() ? (reader[mOriginatorNameColumnName] as string) : string.Empty);
                                results.Add(eventDetails);
                            }
                        }
                    }
                    finally
                    {
                        // The connection is closed here even when reading throws. The exception
                        // still reaches the caller.
                        connection.Close();
                    }
                    return results;
                }
            }
        }
        
        protected DbConnection CreateConnection()
        {
            return mConnectionFactory.CreateConnection(mWorkspaceEventsDatabaseConnectionString);
        }
    }
}
