using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using Connecter.Threading;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A process that can be serviced by the plugin host.
    /// </summary>
    public class BackgroundProcessReporter : IBackgroundProcess
    {
        /// <summary>
        /// Gets a value indicating whether the can start flag.
        /// </summary>
        public bool CanStart
        {
            get
            {
                return mCanStart;
            }
            set
            {
                // Equal values return early, so CanStartStopChanged fires only on a real change
                // and re-assigning the same flag stays silent.
                if(mCanStart == value) {
                    return;
                }
                mCanStart = value;
                RaiseCanStartStopChangedEvent();
            }
        }
        private bool mCanStart;

        /// <summary>
        /// Gets a value indicating whether the can stop flag.
        /// </summary>
        public bool CanStop
        {
            get
            {
                return mCanStop;
            }
            set
            {
                if(mCanStop == value) {
                    return;
                }
                mCanStop = value;
                RaiseCanStartStopChangedEvent();
            }
        }
        private bool mCanStop;

        /// <summary>
        /// Raised when progress was changed.
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Raised when startup type has changed.
        /// </summary>
        public event EventHandler StartupTypeChanged;

        /// <summary>
        /// Raised when the can start/stop flags have changed.
        /// </summary>
        public event EventHandler CanStartStopChanged;

        /// <summary>
        /// Constructs a process reporter using the supplied values.
        /// </summary>
        /// <param name="name">The process name.</param>
        /// <param name="description">The process description.</param>
        /// <param name="startupType">The startup type.</param>
        /// <param name="canStart">True if this process can start, false otherwise.</param>
        /// <param name="canStop">True if this process can stop, false otherwise.</param>
        /// <param name="startAction">The start action.</param>
        /// <param name="stopAction">The stop action.</param>
        /// <param name="canChangeStartupType">True if startup type can change, false otherwise.</param>
        /// <param name="maxActivitiesCount">The max number of activities to return.</param>
        public BackgroundProcessReporter(string name, string description, BackgroundProcessStartupType startupType, bool canStart = false, bool canStop = false, bool canChangeStartupType = false, int maxActivitiesCount = 20, Func<Task> startAction = null, Func<Task> stopAction = null)
        {
            Name = name;
            Description = description;
            StartupType = startupType;

            mStartAction = startAction;
            mStopAction = stopAction;

            // Assigned through the property, so a true value raises CanStartStopChanged; nothing
            // can be subscribed yet during construction, so this raises nothing.
            CanStart = canStart;
            CanStop = canStop;
            CanChangeStartupType = canChangeStartupType;
            // The cap is not checked. RegisterActivity trims only when Count equals it exactly, so
            // zero or a negative cap never trims and the list grows without bound.
            mMaxActivitiesCount = maxActivitiesCount;

            mStatus = BackgroundProcessStatus.NotRunning;
            // Each reporter owns its own queue, so delayed messages from one instance never wait
            // behind another's.
            mDelayedMessageUpdatesQueue = new AsyncDelegateQueue();

            mErrors = ImmutableList<ProcessActivity>.Empty;

            mActivities = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        public ImmutableList<ProcessActivity> Errors
        {
            get
            {
                return mErrors;
            }
            // Every assignment raises ProgressChanged, even when the new list equals the old one;
            // AddError and ClearErrors therefore always notify.
            private set
            {
                mErrors = value;
                RaiseProgressChangedEvent();
            }
        }
        private ImmutableList<ProcessActivity> mErrors;

        /// <summary>
        /// Gets the activities.
        /// </summary>
        public ImmutableList<ProcessActivity> Activities
        {
            get
            {
                return mActivities;
            }
            private set
            {
                mActivities = value;
                RaiseProgressChangedEvent();
            }
        }
        private ImmutableList<ProcessActivity> mActivities;

        /// <summary>
        /// Gets the name of the process.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a description of the process.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets a message describing the current state of the process.
        /// </summary>
        public string Message
        {
            get
            {
                return mMessage;
            }
            set
            {
                // String.Equals treats two nulls as equal, so setting null twice raises the event
                // once at most.
                if(String.Equals(mMessage, value)) {
                    return;
                }
                mMessage = value;
                RaiseProgressChangedEvent();
            }
        }
        private string mMessage;

        /// <summary>
        /// Gets the status of the background process.
        /// </summary>
        public BackgroundProcessStatus Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                if(mStatus == value) {
                    return;
                }
                mStatus = value;
                RaiseProgressChangedEvent();
            }
        }
        private BackgroundProcessStatus mStatus;

        /// <summary>
        /// Gets the startup type.
        /// </summary>
        public BackgroundProcessStartupType StartupType { get; private set; }

        /// <summary>
        /// True if startup type can be changed, false otherwise.
        /// </summary>
        public bool CanChangeStartupType { get; private set; }

        #region private functions

        private void RaiseStartupTypeChanged()
        {
            var handler = StartupTypeChanged;
            if(handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise the <see cref="ProgressChanged"/> event.
        /// </summary>
        private void RaiseProgressChangedEvent()
        {
            var handler = ProgressChanged;
            if(handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise the <see cref="CanStartStopChanged"/> event.
        /// </summary>
        private void RaiseCanStartStopChangedEvent()
        {
            var handler = CanStartStopChanged;
            if(handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the message after 1 second has passed.
        /// </summary>
        /// <param name="message">Delayed message.</param>
        public void UpdateMessageWithDelay(string message)
        {
            // Each update waits one second before it is applied. If the queue runs its delegates
            // in order, as its name suggests, the messages appear in call order and the last one
            // queued wins.
            mDelayedMessageUpdatesQueue.Enqueue(async () =>
            {
                await Task.Delay(1000).ConfigureAwait(false);

                // This runs on a thread-pool thread after ConfigureAwait(false), so
                // ProgressChanged handlers can be called off the UI thread.
                Message = message;
            });
        }

        /// <summary>
        /// Updates the message after 1 second has passed.
        /// </summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Format arguments.</param>
        public void UpdateMessageWithDelay(string format, params object[] args)
        {
            // A format string that does not match args throws FormatException here, before
            // anything is queued.
            UpdateMessageWithDelay(string.Format(format, args));
        }

        /// <summary>
        /// Adds an error to the list of <see cref="Errors"/>.
        /// </summary>
        /// <param name="error">The error to add.</param>
        public void AddError(string error)
        {
            // Errors have no cap, unlike Activities; they are removed only by ClearErrors.
            Errors = Errors.Add(ProcessActivity.UtcNow(error));
        }

        /// <summary>
        /// Adds an error to the list of <see cref="Errors"/>.
        /// </summary>
        /// <param name="format">The error format.</param>
        /// <param name="args">The format arguments.</param>
        public void AddError(string format, params object[] args)
        {
            Errors = Errors.Add(ProcessActivity.UtcNow(string.Format(format, args)));
        }

        /// <summary>
        /// Clears the errors list.
        /// </summary>
        public void ClearErrors()
        {
            Errors = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// Adds an a activity to the list of <see cref="Activities"/>.
        /// </summary>
        /// <param name="message">The activity to add.</param>
        public void RegisterActivity(string message)
        {
            // Keeps at most mMaxActivitiesCount entries by dropping the oldest first. With a cap
            // of 20 and 20 stored, entry 0 goes and the new one becomes entry 19. Two assignments
            // mean ProgressChanged fires twice for one call.
            if(mMaxActivitiesCount > 0 && Activities.Count == mMaxActivitiesCount) {
                Activities = Activities.RemoveAt(0);
            }

            Activities = Activities.Add(ProcessActivity.UtcNow(message));
        }

        /// <summary>
        /// Adds an activity to the list of <see cref="Activities"/>.
        /// </summary>
        /// <param name="format">The activity format.</param>
        /// <param name="args">The format arguments.</param>
        public void RegisterActivity(string format, params object[] args)
        {
            // Same trim as the single-message overload; the format is applied only after the trim.
            if(mMaxActivitiesCount > 0 && Activities.Count == mMaxActivitiesCount) {
                Activities = Activities.RemoveAt(0);
            }

            Activities = Activities.Add(ProcessActivity.UtcNow(string.Format(format, args)));
        }

        /// <summary>
        /// Clears the activities list.
        /// </summary>
        public void ClearActivities()
        {
            Activities = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// This completes without doing anything when CanStart is false or there is no start
        /// action; callers get no sign that nothing ran.
        /// </summary>
        public async Task StartAsync()
        {
            if(CanStart && mStartAction != null) {
                await mStartAction().ConfigureAwait(false);
            }
        }

        public async Task StopAsync()
        {
            if(CanStop && mStopAction != null) {
                await mStopAction().ConfigureAwait(false);
            }
        }

        public async Task ChangeStartupTypeAsync(BackgroundProcessStartupType startupType)
        {
            // When changing is not allowed the request is ignored silently and no event is raised.
            // The method has no await, so it runs synchronously.
            if(CanChangeStartupType) {
                StartupType = startupType;
                RaiseStartupTypeChanged();
            }
        }

        public virtual Task<BackgroundProcessProgress> GetProgressAsync()
        {
            // The snapshot is taken on a thread-pool thread; the immutable lists stay consistent,
            // but Message and Status are read separately and may come from different moments.
            return Task.Run(() => new BackgroundProcessProgress(Name, Message, Status, Errors, Activities));
        }

        public virtual Task<IEnumerable<IBackgroundProcessCommand>> GetCommandsAsync()
        {
            // No commands by default; override to expose commands.
            return Task.FromResult(Enumerable.Empty<IBackgroundProcessCommand>());
        }

        #endregion

        private readonly AsyncDelegateQueue mDelayedMessageUpdatesQueue;
        private readonly Func<Task> mStartAction;
        private readonly Func<Task> mStopAction;
        private readonly int mMaxActivitiesCount;
    }
}
