/*
 * Polls a serverless workspace's events database every five seconds on a dedicated thread. The
 * last seen event ID lives only inside the polling task. At start, a background cleanup removes
 * events older than 30 days before the newest one, at most once per 60 days. Unobserved events are
 * dispatched at the same time. The polling loop then waits for a starting event ID, fetches newer
 * events on each pass and dispatches them without waiting. Events are attributed to an application
 * GUID rather than a user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.Teamwork.DataAccess;

using sybelio.Diagnostics;

using Npgsql;

namespace Connecter.Teamwork
{
    internal class ServerlessWorkspaceEventsMonitor
        : WorkspaceEventsMonitorBase
    {
        #region Construction

        /// <summary>
        /// The cast throws unless the active workspace is serverless. The application GUID becomes
        /// the originator ID, and no originator name key is given.
        /// </summary>
        public ServerlessWorkspaceEventsMonitor(ITeamworkModuleState teamworkModuleState, IEnumerable<IWorkspaceEventsHandler> handlers)
            : base(SQLiteConnectionFactory.Instance, teamworkModuleState.ActiveWorkspace.SettingsProvider, handlers, teamworkModuleState.ApplicationGUID, "ApplicationGuid", null, ((IServerlessTeamworkWorkspace)teamworkModuleState.ActiveWorkspace).WorkspaceEventsDatabasePath.FullPath)
        {
            this.mNotificationsTaskFactory = new SingleThreadTaskFactory("Workspace events polling thread");
        }

        #endregion

        #region Methods

        public override void StartMonitoring()
        {
            // We won't be waiting for this to complete.
            // We will just have the task running in the background and without any impact on the UI thread...

            this.TryCleanupOldEventsAsync();

            // Not awaited; it runs alongside polling and any failure is only logged.
            this.TryDispatchUnobservedEventsAsync().ContinueOnDefaultContext().OnError(ex => Log.Error(ex, "Error while dispatching unobserved events"));

            Task pollingTask = null;
            // Never completed, so waiting on it is just a timed sleep.
            Task intervalTask = new TaskCompletionSource<bool>().Task;
            this.mPoll = true;
            pollingTask = this.mNotificationsTaskFactory.StartNew(() =>
                {
                    this.Status = BackgroundProcessStatus.Initializing;
                    this.Message = "Retrieving last message id...";
                    Log.Info("Acquiring last workspace event ID");
                    // Blocks this thread until a read succeeds, so polling cannot start while the
                    // database stays unreachable.
                    var lastEventID = this.GetLastEventID(intervalTask);

                    Log.Info("Last workspace event ID acquired. Starting polling");
                    this.Message = string.Empty;
                    this.Status = BackgroundProcessStatus.Running;
                    while (this.mPoll)
                    {
                        // The wait comes before each poll, so the first check happens five seconds
                        // after start. A cleared mPoll is seen only after the current wait and
                        // poll end.
                        intervalTask.Wait(this.PollingInterval);
                        try
                        {
                            var newLastEventID = this.GetLatestEventID();
                            if (newLastEventID > lastEventID)
                            {
                                var events = this.GetLatestEvents(lastEventID);
                                // Same advance rule as the hosted monitor. With lastEventID 10 and
                                // a latest ID of 13, fetched events 11 to 14 give 14, and an empty
                                // fetch gives 13.
                                lastEventID = events.Any() ? Math.Max(newLastEventID, events.Last().ID) : newLastEventID;
                                if (events.Any())
                                {
                                    // Don't wait for the returned task as this will stop polling
                                    this.DispatchEventsAsync(events, this.mHandlers, (handler, d) => handler.HandleEventAsync(d)).ContinueOnDefaultContext().OnError(ex =>
                                        {
                                            Log.Error(ex, "Error while dispatching events to handlers");
                                            this.AddError("Dispatching events failed");
                                        });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // lastEventID is left unchanged on failure, so the same range is tried
                            // again on the next pass.
                            Log.Error(e, "Receiving workspace events failed");
                            this.AddError("Receiving workspace events failed");
                        }
                    }
                });
            
            // Only exceptions that escape the task reach this handler, which is from code outside
            // the loop's try block.
            pollingTask.ContinueOnDefaultContext().OnError(ex =>
                {
                    Log.Error(ex, "Error occured while polling");
                    this.Status = BackgroundProcessStatus.Errored;
                    this.AddError("Error occured while trying to start checking for events");
                });
        }

        public override void StopMonitoring()
        {
            this.mPoll = false;
            // Set at once, even though the polling thread may still be finishing its current pass.
            this.Status = BackgroundProcessStatus.Stopped;
            this.Message = string.Empty;
        }

        protected Task TryCleanupOldEventsAsync()
        {
            // The task is returned so callers can observe it; failures are logged by the
            // continuation either way.
            var task = Task.Run(() => this.CleanupOldEvents());
            task.ContinueOnDefaultContext().OnError(ex => Log.Error(ex, "Error while cleaning up old events"));
            
            return task;
        }

        private void CleanupOldEvents()
        {
            // On the first run only today's date is recorded, so the first cleanup can happen 60
            // days later at the earliest.
            if (!this.mSettingsProvider.Exists(CleanupEventsTimestampSettingKey))
            {
                this.mSettingsProvider.SetStringValue(CleanupEventsTimestampSettingKey, DateTime.UtcNow.ToShortDateString());
                return;
            }

            var lastEventsCleanUpTimestamp = this.mSettingsProvider.TryGetStringValue(CleanupEventsTimestampSettingKey);
            DateTime lastEventsCleanUpTimestampAsDateTime;
            // A value that is missing or cannot be parsed restarts the 60-day count without
            // deleting anything.
            if (string.IsNullOrEmpty(lastEventsCleanUpTimestamp) || !DateTime.TryParse(lastEventsCleanUpTimestamp, out lastEventsCleanUpTimestampAsDateTime))
            {
                this.mSettingsProvider.SetStringValue(CleanupEventsTimestampSettingKey, DateTime.UtcNow.ToShortDateString());
                return;
            }

            var currentDate = DateTime.UtcNow;
            var difference = currentDate - lastEventsCleanUpTimestampAsDateTime;
            // Example: a cleanup recorded 59 days ago returns here. After 60 or more days the code
            // goes on.
            if (difference.Days < 60)
            {
                return;
            }
            // The date is saved before deleting, so a failed delete is not retried until another
            // 60 days pass.
            this.mSettingsProvider.SetStringValue(CleanupEventsTimestampSettingKey, DateTime.UtcNow.ToShortDateString());

            using (var connection = this.CreateConnection())
            {
                connection.Open();

                DateTime lastEventTimestamp;
                using (var command = connection.CreateCommand())
                {
                    // The cutoff is measured from the newest event's timestamp, not from the
                    // current time.
                    command.CommandText = "SELECT Timestamp FROM WorkspaceEvents ORDER BY ID DESC LIMIT 1";
                    command.CommandType = CommandType.Text;

                    object result = null;
                    using (var reader = command.ExecuteReader())
                    {
                        // An empty table leaves nothing to delete.
                        if (!reader.HasRows)
                        {
                            return;
                        }

                        reader.Read();
                        result = reader["timestamp"];
                    }

                    // Any value that is not a DateTime ends the cleanup without deleting.
                    if (result == null || !(result is DateTime))
                    {
                        return;
                    }
                    
                    lastEventTimestamp = (DateTime)result;
                }

                // Deletes every event whose Timestamp is earlier than the newest event's timestamp
                // minus the preservation period.
                using (var command = connection.CreateCommand())
                {
                    var query = this.GetDeleteOldEventQuery();
                    command.CommandText = query;
                    command.CommandType = CommandType.Text;
                    var timestampParameter = command.CreateParameter();
                    timestampParameter.ParameterName = "@lastEventTimestamp";
                    timestampParameter.Value = lastEventTimestamp;
                    command.Parameters.Add(timestampParameter);
                    command.ExecuteNonQuery();
                }
            }
        }

        private string GetDeleteOldEventQuery()
        {
            // The invariant culture keeps the day count as plain digits, giving a SQLite datetime
            // modifier such as "-30 days".
            return string.Format(CultureInfo.InvariantCulture, "DELETE FROM WorkspaceEvents WHERE Timestamp < datetime(@lastEventTimestamp, \"-{0} days\")", EventsPreservationPeriodInDays);
        }

        protected override WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntityDetails evntData)
        {
            // The originator ID was stored as a string and is parsed back into the application
            // GUID.
            return WorkspaceEventOriginator.Application(StringUtil.ToGuid(evntData.OriginatorID));
        }

        /// <summary>
        /// Gets the latest event ID, retrying until it succeeds.
        /// </summary>
        private long GetLastEventID(Task task)
        {
            long lastEventID = 0;
            // Limits logging to the first failure; later failures retry silently every 500 ms.
            bool errorOccurred = false;
            while (true)
            {
                try
                {
                    lastEventID = this.GetLatestEventID();
                }
                catch (Exception e)
                {
                    if (!errorOccurred)
                    {
                        Log.Error(e, "Getting last workspace vent ID failed!");
                        errorOccurred = true;
                    }

                    task.Wait(500);
                    continue;
                }

                break;
            }
            
            return lastEventID;
        }

        #endregion

        #region Data members

        private readonly SingleThreadTaskFactory mNotificationsTaskFactory;
        
        /// <summary>
        /// Time between the end of one poll and the start of the next.
        /// </summary>
        private readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Volatile because StopMonitoring writes it from another thread while the polling thread
        /// reads it.
        /// </summary>
        private volatile bool mPoll;
        /// <summary>
        /// Measured back from the newest event's timestamp when old events are deleted.
        /// </summary>
        private const int EventsPreservationPeriodInDays = 30;
        /// <summary>
        /// The settings key under which the date of the last cleanup is stored.
        /// </summary>
        private const ushort CleanupEventsTimestampSettingKey = 2005;

        #endregion
    }
}
