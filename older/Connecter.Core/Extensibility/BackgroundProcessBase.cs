/*
 * Base for background processes that report a name, description, status, message and a growing
 * error list to observers. Status and Message raise PropertyChanged only when the value changes,
 * while each added error swaps in a new immutable list and raises ErrorsOccurred. Delayed message
 * updates run through one shared AsyncDelegateQueue. Start, Stop and ChangeStartupType do nothing
 * here, and the Can flags report false.
 */
using Connecter.Shared;
using Connecter.Shared.Exceptions;
using Connecter.Threading;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Connecter.Extensibility
{
  public abstract class BackgroundProcessBase : IBackgroundProcess, INotifyPropertyChanged
  {
    private readonly AsyncDelegateQueue mDelayedMessageUpdatesQueue;
    /// <summary>
    /// Starts empty rather than null, so ErrorsCount and GetErrors work before any error is added.
    /// </summary>
    private ImmutableList<string> mErrors;
    private string mMessage;
    private BackgroundProcessStatus mStatus;

    public event EventHandler ErrorsOccurred;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Name { get; private set; }

    public string Description { get; private set; }

    public string Message
    {
      get
      {
        return this.mMessage;
      }

      protected set
      {
        // string.Equals counts two nulls as equal, so assigning null again raises no event.
        if (string.Equals(this.mMessage, value))
        {
          // do nothing
          return;
        }

        this.mMessage = value;

        this.RaisePropertyChangedEvent(nameof(this.Message));
      }
    }

    public BackgroundProcessStatus Status
    {
      get
      {
        return this.mStatus;
      }

      protected set
      {
        if (this.mStatus == value)
        {
          // do nothing
          return;
        }

        this.mStatus = value;
        this.RaisePropertyChangedEvent(nameof(this.Status));
      }
    }

    private ImmutableList<string> Errors
    {
      get
      {
        return this.mErrors;
      }

      // Raises ErrorsOccurred on every assignment, without comparing against the old list.
      set
      {
        this.mErrors = value;
        this.RaiseErrorsOccurredEvent();
      }
    }

    public int ErrorsCount
    {
      get { return this.Errors.Count; }
    }

    public BackgroundProcessStartupType StartupType { get; private set; }

    public bool CanChangeStartupType
    {
      get { return false; }
    }

    public bool CanStart
    {
      get { return false; }
    }

    public bool CanStop
    {
      get { return false; }
    }

    public BackgroundProcessBase(string name, string description, BackgroundProcessStartupType startupType)
    {
      this.Name = name;
      this.Description = description;
      this.mStatus = BackgroundProcessStatus.NotRunning;
      this.StartupType = startupType;
      this.mDelayedMessageUpdatesQueue = new AsyncDelegateQueue();
      this.mErrors = ImmutableList<string>.Empty;
    }

    public IEnumerable<string> GetErrors()
    {
      return this.Errors;
    }

    protected void UpdateMessageWithDelay(string message)
    {
      // Each queued delegate waits one second before setting Message, and ConfigureAwait(false)
      // means PropertyChanged may be raised on a thread-pool thread.
      this.mDelayedMessageUpdatesQueue.Enqueue(async delegate
      {
        await Task.Delay(1000).ConfigureAwait(false);
        this.Message = message;
      }, null);
    }

    protected void AddError(string error)
    {
      // Add returns a new list and leaves the old one untouched; for example, with two errors
      // stored, ErrorsCount becomes 3 once handlers run.
      this.Errors = this.Errors.Add(error);
    }

    protected void RaisePropertyChangedEvent(string propertyName)
    {
      // Copying to a local keeps a handler that detaches after the null check from causing a null
      // call.
      var handler = this.PropertyChanged;
      if (handler == null)
      {
        return;
      }

      handler(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaiseErrorsOccurredEvent()
    {
      var handler = this.ErrorsOccurred;
      if (handler == null)
      {
        return;
      }

      handler(this, EventArgs.Empty);
    }

    public virtual void Start()
    {
    }

    public virtual void Stop()
    {
    }

    public virtual void ChangeStartupType(BackgroundProcessStartupType startupType)
    {
    }
  }
}
