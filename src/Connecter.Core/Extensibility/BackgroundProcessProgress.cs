/*
 * Holds an immutable snapshot of a background process's state: its name, message, status, errors
 * and activity history. Every property has a private setter and is set once in the constructor.
 * Progress changes are therefore reported by creating a new instance. Create builds a snapshot
 * with an empty message and empty lists, and Empty is a shared instance with status None.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Connecter.Extensibility
{
    public class BackgroundProcessProgress
    {
        /// <summary>
        /// A single shared instance is safe to reuse because none of its properties can be changed
        /// after construction.
        /// </summary>
        public static readonly BackgroundProcessProgress Empty = new BackgroundProcessProgress(string.Empty,
            string.Empty,
            BackgroundProcessStatus.None,
            ImmutableList<ProcessActivity>.Empty,
            ImmutableList<ProcessActivity>.Empty);

        public static BackgroundProcessProgress Create(string name)
        {
            return new BackgroundProcessProgress(name, string.Empty, BackgroundProcessStatus.None, ImmutableList<ProcessActivity>.Empty, ImmutableList<ProcessActivity>.Empty);
        }
        /// <summary>
        /// Callers that need a message, errors or history must use the full constructor.
        /// </summary>
        public static BackgroundProcessProgress Create(string name, BackgroundProcessStatus status)
        {
            return new BackgroundProcessProgress(name, string.Empty, status, ImmutableList<ProcessActivity>.Empty, ImmutableList<ProcessActivity>.Empty);
        }

        public string ProcessName { get; private set; }
        public string Message { get; private set; }
        public BackgroundProcessStatus Status { get; private set; }
        public IReadOnlyList<ProcessActivity> Errors { get; private set; }
        public IReadOnlyList<ProcessActivity> ActivityHistory { get; private set; }

        public BackgroundProcessProgress(string processName, string message, BackgroundProcessStatus status, IReadOnlyList<ProcessActivity> errors, IReadOnlyList<ProcessActivity> activityHistory)
        {
            ProcessName = processName;
            Message = message;
            Status = status;
            // The lists are stored as given, so this class makes no copy of them and does not
            // check them for null.
            Errors = errors;
            ActivityHistory = activityHistory;
        }
    }
}
