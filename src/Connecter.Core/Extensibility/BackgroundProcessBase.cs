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
    public abstract class BackgroundProcessBase : IBackgroundProcess
    {
        /// <summary>
        /// Gets a value indicating whether this can change startup type.
        /// </summary>
        public virtual bool CanChangeStartupType
        {
            get
            {
                // Fixed at false here; a subclass must override this and ChangeStartupTypeAsync to
                // support changing the mode.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this can start.
        /// </summary>
        public bool CanStart
        {
            get
            {
                return mCanStart;
            }
            set
            {
                // Changes to the flag raise CanStartStopChanged only when the value differs;
                // writing the protected fields mCanStart/mCanStop directly skips the event.
                if(mCanStart == value) {
                    return;
                }
                mCanStart = value;
                RaiseCanStartStopChangedEvent();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this can stop.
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

        /// <summary>
        /// Raised when progress was changed.
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Raised when the can start/stop flags have changed.
        /// </summary>
        public event EventHandler CanStartStopChanged;

        /// <summary>
        /// Constructs a background process base using the supplied values.
        /// </summary>
        /// <param name="name">The process name.</param>
        /// <param name="description">The process description.</param>
        /// <param name="startupType">The startup type.</param>
        /// <param name="maxActivitiesCount">The max number of activities.</param>
        public BackgroundProcessBase(string name, string description, BackgroundProcessStartupType startupType, int maxActivitiesCount = 20)
        {
            Name = name;
            Description = description;
            // The status field is set directly, so construction raises no ProgressChanged.
            mStatus = BackgroundProcessStatus.NotRunning;
            StartupType = startupType;

            mMaxActivitiesCount = maxActivitiesCount;
            mDelayedMessageUpdatesQueue = new AsyncDelegateQueue();

            mErrors = ImmutableList<ProcessActivity>.Empty;

            mActivities = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// Gets the errors list.
        /// </summary>
        private ImmutableList<ProcessActivity> Errors
        {
            get
            {
                return mErrors;
            }
            // Every assignment raises ProgressChanged, whether or not the contents changed.
            set
            {
                mErrors = value;
                RaiseProgressChangedEvent();
            }
        }
        private  ImmutableList<ProcessActivity> mErrors;

        /// <summary>
        /// Gets the activities list.
        /// </summary>
        private ImmutableList<ProcessActivity> Activities
        {
            get
            {
                return mActivities;
            }
            set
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
            protected set
            {
                // A message equal to the current one is ignored, so repeated delayed updates with
                // the same text raise nothing.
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
            protected set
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

        #region Methods

        /// <summary>
        /// Updates the message after 1 second has passed.
        /// </summary>
        /// <param name="message">Delayed message.</param>
        protected void UpdateMessageWithDelay(string message)
        {
            // The message is applied one second later on a thread-pool thread, so ProgressChanged
            // may be raised off the calling thread.
            mDelayedMessageUpdatesQueue.Enqueue(async () =>
            {
                await Task.Delay(1000).ConfigureAwait(false);

                Message = message;
            });
        }

        /// <summary>
        /// Updates the message after 1 second has passed.
        /// </summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Format arguments.</param>
        protected void UpdateMessageWithDelay(string format, params object[] args)
        {
            UpdateMessageWithDelay(string.Format(format, args));
        }

        /// <summary>
        /// Clears the errors list.
        /// </summary>
        protected void ClearErrors()
        {
            Errors = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// Sets the provided error as the first in the list.
        /// </summary>
        /// <param name="error">The error message.</param>
        protected void SetError(string error)
        {
            // This replaces every earlier error with a single entry and raises ProgressChanged
            // once.
            Errors = ImmutableList.Create(ProcessActivity.UtcNow(error));
        }

        /// <summary>
        /// Adds a new error to the list.
        /// </summary>
        /// <param name="error">The error to add.</param>
        protected void AddError(string error)
        {
            // Unlike the reporter, errors here share the activity cap: at the cap the oldest error
            // is dropped first. A cap of zero or below is never equal to the count, so no trimming
            // happens.
            if(mMaxActivitiesCount > 0 && Errors.Count == mMaxActivitiesCount) {
                Errors = Errors.RemoveAt(0);
            }

            Errors = Errors.Add(ProcessActivity.UtcNow(error));
        }

        /// <summary>
        /// Adds a new error to the list.
        /// </summary>
        /// <param name="format">The error format.</param>
        /// <param name="args">The format arguments.</param>
        protected void AddError(string format, params object[] args)
        {
            if(mMaxActivitiesCount > 0 && Errors.Count == mMaxActivitiesCount) {
                Errors = Errors.RemoveAt(0);
            }

            Errors = Errors.Add(ProcessActivity.UtcNow(string.Format(format, args)));
        }

        /// <summary>
        /// Adds an activity to the list.
        /// </summary>
        /// <param name="message">The activity to add.</param>
        protected void RegisterActivity(string message)
        {
            // Keeps at most mMaxActivitiesCount entries, oldest out first; for example, at 20
            // entries the first one is dropped before the new one is added.
            if(mMaxActivitiesCount > 0 && Activities.Count == mMaxActivitiesCount) {
                Activities = Activities.RemoveAt(0);
            }

            Activities = Activities.Add(ProcessActivity.UtcNow(message));
        }

        /// <summary>
        /// Clears the activities list.
        /// </summary>
        protected void ClearActivities()
        {
            Activities = ImmutableList<ProcessActivity>.Empty;
        }

        /// <summary>
        /// The default implementation does nothing and completes at once; subclasses override these
        /// to act.
        /// </summary>
        public virtual async Task ChangeStartupTypeAsync(BackgroundProcessStartupType startupType)
        {
        }

        public virtual async Task StartAsync()
        {
        }

        public virtual async Task StopAsync()
        {
        }

        public virtual Task<BackgroundProcessProgress> GetProgressAsync()
        {
            // Errors and Activities are private here, so this snapshot is the only way outside
            // code sees them.
            return Task.Run(() => new BackgroundProcessProgress(Name, Message, Status, Errors, Activities));
        }

        public virtual Task<IEnumerable<IBackgroundProcessCommand>> GetCommandsAsync()
        {
            return Task.FromResult(Enumerable.Empty<IBackgroundProcessCommand>());
        }

        /// <summary>
        /// Raise the <see cref="ProgressChanged"/> event.
        /// </summary>
        protected void RaiseProgressChangedEvent()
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

        private readonly AsyncDelegateQueue mDelayedMessageUpdatesQueue;
        private readonly int mMaxActivitiesCount;

        /// <summary>
        /// Writing these fields directly bypasses the CanStart and CanStop setters and raises no
        /// CanStartStopChanged.
        /// </summary>
        protected bool mCanStart;
        protected bool mCanStop;
    }
}
