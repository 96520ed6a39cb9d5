/*
 * Watches a PostgreSQL-hosted workspace for new events through LISTEN notifications. A
 * reconnecting loop runs on its own dedicated thread. Each notification, and each manual check
 * from CheckForEventsCommand, runs GetAndDispatchNewEvents. That method reads the latest event ID
 * under a lock, fetches the newer events, advances mLastEventID and hands the events to the
 * handlers without waiting for them. Status drives the loop: Initializing makes it read the
 * starting ID, and Errored makes it catch up on missed events after reconnecting. StopMonitoring
 * only clears a flag, which the loop sees once its current wait returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Teamwork.DataAccess;

using sybelio.Diagnostics;

using Npgsql;

namespace Connecter.Teamwork
{
    internal class HostedWorkspaceEventsMonitor
        : WorkspaceEventsMonitorBase
    {
        #region Construction

        /// <summary>
        /// The casts throw InvalidCastException unless the active workspace and user are hosted
        /// types. The user ID, turned to a string, becomes the originator ID passed to the base
        /// class.
        /// </summary>
        public HostedWorkspaceEventsMonitor(ITeamworkModuleState teamworkModuleState, IEnumerable<IWorkspaceEventsHandler> handlers, IHostedTeamworkUserSettingsProviderFactory settingsProviderFactory)
            : base(PostgreSqlDatabaseConnectionFactory.Instance, settingsProviderFactory.CreateSettingsProvider((IHostedTeamworkWorkspace)teamworkModuleState.ActiveWorkspace, (IHostedTeamworkWorkspaceUser)teamworkModuleState.ActiveUser), handlers, ((IHostedTeamworkWorkspaceUser)teamworkModuleState.ActiveUser).ID.ToString(), "UserGUID", "UserName", ((IHostedTeamworkWorkspace)teamworkModuleState.ActiveWorkspace).ConnectionString)
        {
            this.mWorkspace = (IHostedTeamworkWorkspace)teamworkModuleState.ActiveWorkspace;
            // The listen loop blocks on this thread for as long as monitoring runs, so it needs a
            // thread to itself.
            this.mNotificationsTaskFactory = new SingleThreadTaskFactory("Workspace events notification thread");

            // Starting in Initializing makes the first pass of the listen loop read the
            // latest event ID before listening.
            this.Status = BackgroundProcessStatus.Initializing;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only inside GetAndDispatchNewEvents while the lock is held. CheckForEventsCommand
        /// reads it to disable itself.
        /// </summary>
        internal bool IsDispatchingEvents { get; private set; }

        #endregion

        #region Methods

        public override void StartMonitoring()
        {
            // Runs alongside the listen loop and is not awaited; its errors are only logged.
            this.TryDispatchUnobservedEventsAsync().ContinueOnDefaultContext().OnError(ex => Log.Error(ex, "Error while dispatching unobserved events"));

            // Must be set before the loop starts, or the loop's first condition check fails and
            // the task ends at once.
            this.mIsListeningForEvents = true;
            this.StartListeningForEvents();
        }

        public override void StopMonitoring()
        {
            this.mIsListeningForEvents = false;
        }

        /// <summary>
        /// Builds a new command on every call, always bound to this monitor.
        /// </summary>
        public override Task<IEnumerable<IBackgroundProcessCommand>> GetCommandsAsync()
        {
            return Task.FromResult<IEnumerable<IBackgroundProcessCommand>>(new CheckForEventsCommand(this).ToArrayWithSingleElement());
        }

        /// <summary>
        /// Runs on the thread pool, not on the notification thread. The lock in
        /// GetAndDispatchNewEvents keeps the two from dispatching at once.
        /// </summary>
        internal Task CheckForEventsAsync()
        {
            return Task.Run(
                () =>
                {
                    var isNewEventDispatched = this.GetAndDispatchNewEvents();
                    if (isNewEventDispatched)
                    {
                        this.RegisterActivity("New messages dispatched");
                    }
                    else
                    {
                        this.RegisterActivity("No new messages available");
                    }
                });
        }

        private void StartPollingForEvents()
        {
            // Fires first after one polling interval and then once per interval, calling
            // GetAndDispatchNewEvents from a timer thread.
            this.mPollingTimer = new System.Threading.Timer(this.OnPollingTimerElapsedEventHandler, null, this.mPollingInterval, this.mPollingInterval);
        }

        private void StartListeningForEvents()
        {
            Task task = new TaskCompletionSource<bool>().Task;
            this.mNotificationsTaskFactory.StartNew(
                () =>
                {
                    // Retry connection loop
                    while (this.mIsListeningForEvents)
                    {
                        try
                        {
                            // Later passes keep mLastEventID, so events inserted while
                            // disconnected still count as newer than it.
                            if (this.Status == Connecter.Extensibility.BackgroundProcessStatus.Initializing)
                            {
                                this.Message = "Retrieving last message id...";
                                this.mLastEventID = this.GetLatestEventID();
                            }

                            // A new connection is made on each pass of the retry loop. Disposing
                            // it on exit or on an exception drops the LISTEN, which the next pass
                            // registers again.
                            using (var connection = new NpgsqlConnection(this.mWorkspace.ConnectionString))
                            {
                                connection.Open();
                                this.Message = string.Empty;

                                // Catches up on events inserted while no LISTEN was active, before
                                // notifications resume.
                                if (this.Status == BackgroundProcessStatus.Errored)
                                {
                                    this.GetAndDispatchNewEvents();
                                }

                                // Moving out of Errored here means the next failure is logged and
                                // reported again.
                                this.Status = BackgroundProcessStatus.Running;
                                // Failures are logged and recorded with AddError inside the
                                // handler instead of escaping it.
                                connection.Notification += (s, en) =>
                                    {
                                        try
                                        {
                                            this.UpdateMessageWithDelay("Notifications received");
                                            this.GetAndDispatchNewEvents();
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Error(e, "Receiving workspace event failed");
                                            this.AddError("Receiving workspace events failed");
                                        }
                                    };

                                using (var command = connection.CreateCommand())
                                {
                                    // The channel name must match the one the database notifies
                                    // on, or no notifications arrive.
                                    command.CommandText = "LISTEN workspace_event_insrted_event;";
                                    command.ExecuteNonQuery();
                                }

                                // A timeout of zero is passed to Wait for all connections, since a
                                // non-zero timeout is not supported over SSL.
                                int timeout = 0;
                                while (this.mIsListeningForEvents)
                                {
                                    this.UpdateMessageWithDelay("Waiting for notifications...");
                                    // Wait blocks until the server sends something; each
                                    // notification received raises the Notification event above.
                                    connection.Wait(timeout);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Only the first failure of a series is logged and reported. Later
                            // failures keep the Errored status and just back off before
                            // reconnecting.
                            if (this.Status != BackgroundProcessStatus.Errored)
                            {
                                Log.Error(e, "Error occured while checking for events");
                                this.Status = BackgroundProcessStatus.Errored;
                                this.UpdateMessageWithDelay(string.Empty);
                                this.SetError("Error occured while checking for events");
                            }
                            
                            // Blocks this thread for the back-off interval; the task never
                            // completes, so the wait always lasts the whole interval.
                            task.Wait(this.mOnErrorWaitInterval);
                        }
                    }
                });
        }

        /// <summary>
        /// Returns true only when this call fetched at least one event. Returning false does not
        /// mean the handlers succeeded or failed.
        /// </summary>
        private bool GetAndDispatchNewEvents()
        {
            bool hasEvents = false;
            lock (this.mDispatchEventsLock)
            {
                this.IsDispatchingEvents = true;
                try
                {
                    var newLastEventID = this.GetLatestEventID();
                    // Example: mLastEventID is 10 and the latest ID read is 13. If the fetch
                    // returns 11 to 14, the ID becomes 14. If the fetch returns nothing, it
                    // becomes 13. If the latest ID is 10 or less, nothing is fetched.
                    if (newLastEventID > this.mLastEventID)
                    {
                        var events = this.GetLatestEvents(this.mLastEventID);
                        // Events inserted after the latest ID was read are fetched too, so the ID
                        // moves past the last fetched one and they are not dispatched again.
                        this.mLastEventID = events.Any() ? Math.Max(newLastEventID, events.Last().ID) : newLastEventID;
                        if (events.Any())
                        {
                            hasEvents = true;
                            this.UpdateMessageWithDelay("Dispatching notifications...");
                            // Not awaited, so the lock and IsDispatchingEvents are released before
                            // the handlers finish.
                            this.DispatchEventsAsync(events, this.mHandlers, (handler, d) => handler.HandleEventAsync(d)).ContinueOnDefaultContext().OnError(ex =>
                                {
                                    Log.Error(ex, "Error while dispatching events to handlers");
                                    this.AddError("Dispatching events failed");
                                });
                        }
                    }
                }
                finally
                {
                    this.IsDispatchingEvents = false;
                }
            }

            return hasEvents;
        }

        /// <summary>
        /// The originator ID was stored as a string and is parsed back into the numeric user ID
        /// here.
        /// </summary>
        protected override WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntityDetails eventDetails)
        {
            return WorkspaceEventOriginator.User(StringUtil.ToLong(eventDetails.OriginatorID), eventDetails.OriginatorName);
        }

        private void OnPollingTimerElapsedEventHandler(object state)
        {
            this.GetAndDispatchNewEvents();
        }

        #endregion

        #region Data members

        private readonly IHostedTeamworkWorkspace mWorkspace;
        private readonly SingleThreadTaskFactory mNotificationsTaskFactory;
        private readonly object mDispatchEventsLock = new object();

        /// <summary>
        /// The highest event ID already handled; only events above it are fetched.
        /// </summary>
        private long mLastEventID;
        private readonly TimeSpan mPollingInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The back-off between reconnect attempts after the listen connection fails.
        /// </summary>
        private readonly TimeSpan mOnErrorWaitInterval = TimeSpan.FromSeconds(5);
        private Timer mPollingTimer;
        /// <summary>
        /// Volatile because StopMonitoring writes it from the caller's thread while the listen
        /// thread reads it.
        /// </summary>
        private volatile bool mIsListeningForEvents;
        #endregion
    }
}
