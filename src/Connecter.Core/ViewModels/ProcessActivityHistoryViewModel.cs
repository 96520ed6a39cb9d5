/*
 * Turns a sequence of ProcessActivity records into view models for display. The history view model
 * holds a display name, an icon id and an array of entry view models, which Refresh rebuilds from
 * scratch. Each entry formats its message with a local time and can show it in the shared message
 * dialog through its command.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
  /// <summary>
  /// UI representation of a <see cref="ProcessActivity"/> collection; used to display
  /// activity of one of more running processes.
  /// </summary>
  public class ProcessActivityHistoryViewModel : BaseViewModel, IProcessActivityHistoryViewModel
  {
    private readonly IMessageDialog mMessageDialog;
    private IEnumerable<ProcessActivityViewModel> mActivityHistory;

    public string Name { get; private set; }
    public string IconID { get; private set; }
    public IEnumerable<ProcessActivityViewModel> ActivityHistory
    {
      get { return mActivityHistory; }
      private set
      {
        mActivityHistory = value;
        OnPropertyChanged(nameof(ActivityHistory));
      }
    }

    /// <summary>
    /// Uses "SettingsIconGeometry" as the icon when none is given.
    /// </summary>
    public ProcessActivityHistoryViewModel(IMessageDialog messageDialog, string processName, IEnumerable<ProcessActivity> activityHistory)
      : this(messageDialog, "SettingsIconGeometry", processName, activityHistory)
    {}

    public ProcessActivityHistoryViewModel(IMessageDialog messageDialog, string iconID, string processName, IEnumerable<ProcessActivity> activityHistory)
    {
      mMessageDialog = messageDialog;
      IconID = iconID;
      // A process name of "Sync" gives "Sync Activity".
      Name = string.Format("{0} Activity", processName);
      Refresh(activityHistory);
    }

    public void Refresh(IEnumerable<ProcessActivity> activityHistory)
    {
      // ToArray builds the entry view models once, so bindings that enumerate the list again do
      // not recreate them. Replacing the whole collection raises a single notification.
      ActivityHistory = activityHistory.Select(e => new ProcessActivityViewModel(mMessageDialog, e)).ToArray();
    }
  }

  /// <summary>
  /// Represents a <see cref="ProcessActivity"/> entry; used to display a process' activity
  /// to the user.
  /// </summary>
  public class ProcessActivityViewModel : BaseViewModel
  {
    private readonly IMessageDialog mMessageDialog;
    public string Message { get; private set; }
    public DelegateCommand OpenMessageCommand { get; private set; }

    private void OpenMessageCommandAction()
    {
      mMessageDialog.ShowInfoAsync(Message);
    }

    public ProcessActivityViewModel(IMessageDialog messageDialog, ProcessActivity activity)
    {
      mMessageDialog = messageDialog;
      // The timestamp is converted to local time and formatted as a long time string. An activity
      // whose message is "Started" reads "<local time>: Started".
      Message = string.Format("{0}: {1}", activity.Timestamp.ToLocalTime().ToLongTimeString(), activity.Message);
      OpenMessageCommand = new DelegateCommand(OpenMessageCommandAction);
    }
  }
}
