/*
 * Extension methods that route loading-dialog work through SendWorkAsync at
 * DispatcherPriority.Normal, so async code can create, show, update and stop an ILoadingDialog.
 * The presenter extensions build the dialog inside the dispatched work and return it through the
 * task. The dialog extensions then show it, optionally after a delay or with a cancel button,
 * change its message, and stop it. The synchronous StopLoading overloads fill in whatever
 * arguments the caller leaves out, and several async overloads reuse them inside the dispatched
 * work.
 */
using Connecter.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
  public static class LoadingDialogExtensions
  {
    public static Task<ILoadingDialog> CreateLoadingDialogAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, bool showBorder = false)
    {
      return presenter.SendWorkAsync(p => p.CreateLoadingDialog(loadingMessage, showBorder), DispatcherPriority.Normal);
    }

    /// <summary>
    /// The task yields the dialog once ShowDialogAsync has been started; that call's task is not
    /// awaited, so the dialog may still be opening when the caller receives it.
    /// </summary>
    public static Task<ILoadingDialog> ShowLoadingDialogAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, bool showBorder = false)
    {
      return presenter.SendWorkAsync(service =>
      {
        var loadingDialog = service.CreateLoadingDialog(loadingMessage, showBorder);
        loadingDialog.ShowDialogAsync();
        return loadingDialog;
      }, DispatcherPriority.Normal);
    }

    public static Task<ILoadingDialog> ShowLoadingDialogWithDelayAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, TimeSpan delay, bool showBorder = false)
    {
      return presenter.SendWorkAsync(service =>
      {
        var loadingDialog = service.CreateLoadingDialog(loadingMessage, showBorder);
        loadingDialog.ShowDialogWithDelayAsync(delay);
        return loadingDialog;
      }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Overloads taking a done message pass LoadingDialogStatusMessage.Empty or null as the status,
    /// depending on the overload, and null for any callback that is not supplied.
    /// </summary>
    public static void StopLoading(this ILoadingDialog dialog, string doneMessage)
    {
      dialog.StopLoading(doneMessage, LoadingDialogStatusMessage.Empty, null);
    }

    public static void StopLoading(this ILoadingDialog dialog, Action onDialogClosed)
    {
      dialog.StopLoading(null, null, onDialogClosed);
    }

    public static void StopLoading(this ILoadingDialog dialog, string doneMessage, LoadingDialogStatusMessage statusMessage)
    {
      dialog.StopLoading(doneMessage, statusMessage, null);
    }

    public static void StopLoading(this ILoadingDialog dialog, string doneMessage, Action onDialogClosed)
    {
      dialog.StopLoading(doneMessage, null, onDialogClosed);
    }

    public static void ShowDialogWithCancelButton(this ILoadingDialog dialog, CancellationTokenSource tokenSource)
    {
      dialog.ShowDialogWithCancelButton(() => tokenSource.Cancel());
    }

    /// <summary>
    /// Returns at once; after the delay the continuation posts the show back with BeginInvoke, and
    /// nothing reports when or whether the dialog appeared.
    /// </summary>
    public static void ShowDialogWithDelay(this ILoadingDialog dialog, TimeSpan delay)
    {
      Task.Delay(delay).ContinueWith(t =>
      {
        dialog.BeginInvoke(() => dialog.ShowDialog(), DispatcherPriority.Normal);
      }
      );
    }

    public static void ShowDialogWithDelayAndCancelButton(this ILoadingDialog dialog, TimeSpan delay, CancellationTokenSource tokenSource)
    {
      Task.Delay(delay).ContinueWith(t =>
      {
        dialog.BeginInvoke(() => dialog.ShowDialogWithCancelButton(tokenSource), DispatcherPriority.Normal);
      }
      );
    }

    /// <summary>
    /// The work sent only schedules the delayed show and returns at once, so this task does not
    /// wait out the delay.
    /// </summary>
    public static Task ShowDialogWithDelayAsync(this ILoadingDialog dialog, TimeSpan delay)
    {
      return dialog.SendWorkAsync(d => d.ShowDialogWithDelay(delay), DispatcherPriority.Normal);
    }

    public static Task ShowDialogWithCancelButtonAsync(this ILoadingDialog dialog, Action onCancelButtonClick)
    {
      return dialog.SendWorkAsync(() => dialog.ShowDialogWithCancelButton(onCancelButtonClick), DispatcherPriority.Normal);
    }

    public static Task ShowDialogWithCancelButtonAsync(this ILoadingDialog dialog, CancellationTokenSource tokenSource)
    {
      return dialog.SendWorkAsync(() => dialog.ShowDialogWithCancelButton(tokenSource), DispatcherPriority.Normal);
    }

    public static Task UpdateLoadingMessageAsync(this ILoadingDialog loadingDialog, string message)
    {
      return loadingDialog.SendWorkAsync(() => loadingDialog.UpdateLoadingMessage(message), DispatcherPriority.Normal);
    }

    public static Task UpdateLoadingMessageAsync(this ILoadingDialog loadingDialog, string format, params object[] args)
    {
      // String.Format runs inside the sent work, so a bad format string fails there rather than at
      // the call site.
      return loadingDialog.SendWorkAsync(() => loadingDialog.UpdateLoadingMessage(string.Format(format, args)), DispatcherPriority.Normal);
    }

    public static Task StopLoadingAsync(this ILoadingDialog dialog)
    {
      return dialog.SendWorkAsync(d => d.StopLoading(), DispatcherPriority.Normal);
    }

    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message)
    {
      return dialog.SendWorkAsync(d => d.StopLoading(message, LoadingDialogStatusMessage.Empty, null), DispatcherPriority.Normal);
    }

    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message, LoadingDialogStatusMessage statusMessage)
    {
      return dialog.SendWorkAsync(d => d.StopLoading(message, statusMessage, null), DispatcherPriority.Normal);
    }

    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message, Action onDialogClosed)
    {
      // Goes through the StopLoading(string, Action) extension, which passes a null status
      // message.
      return dialog.SendWorkAsync(d => d.StopLoading(message, onDialogClosed), DispatcherPriority.Normal);
    }

    /// <summary>
    /// The returned task completes only when the dialog invokes the closed callback, not when the
    /// StopLoading work is sent; the SendWorkAsync task itself is not returned.
    /// </summary>
    public static Task StopLoadingAndWaitToCloseAsync(this ILoadingDialog dialog, string message)
    {
      var tcs = new TaskCompletionSource<bool>();
      dialog.SendWorkAsync(d => d.StopLoading(message, LoadingDialogStatusMessage.Empty, () => tcs.SetResult(true)), DispatcherPriority.Normal);
      return tcs.Task;
    }
  }
}
