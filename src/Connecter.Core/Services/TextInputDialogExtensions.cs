/*
 * Extension methods that let callers open text-input, generic and loading dialogs, and drive them
 * from any thread. Most async overloads wrap a synchronous dialog call in SendWorkAsync at normal
 * dispatcher priority, so the UI work runs through the dialog's dispatcher and the caller gets a
 * Task. The loading-dialog helpers create a dialog through the presenter service, start showing it
 * without awaiting, and return the dialog. The caller can then update its message and stop it
 * through the update and stop helpers. Delayed variants wait on Task.Delay and then queue the show
 * with BeginInvoke.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.IO;

namespace Connecter.Services
{
  public static class TextInputDialogExtensions
  {
    /// <summary>
    /// The caption-only overloads build a TextInputDialogOptions from the caption and mode, and the
    /// overload below also sets InitialText.
    /// </summary>
    public static TextInputDialogResult ShowDialog(this ITextInputDialog dialog, string caption, TextInputMode mode = TextInputMode.Normal) => dialog.ShowDialog(new TextInputDialogOptions(caption) { Mode = mode });
    public static Task<TextInputDialogResult> ShowDialogAsync(this ITextInputDialog dialog, string caption, TextInputMode mode = TextInputMode.Normal) => dialog.ShowDialogAsync(new TextInputDialogOptions(caption) { Mode = mode });
    public static Task<TextInputDialogResult> ShowDialogAsync(this ITextInputDialog dialog, string caption, string initialText, TextInputMode mode = TextInputMode.Normal) => dialog.ShowDialogAsync(new TextInputDialogOptions(caption) { Mode = mode, InitialText = initialText });

    /// <summary>
    /// Returns null when the user picks anything other than OK, and otherwise converts the entered
    /// text with ToFileName. Because of ConfigureAwait(false), that conversion may run on a
    /// thread-pool thread rather than the caller's context.
    /// </summary>
    public static async Task<FileName> ShowWithFullySelectedFilenameAsync(this ITextInputDialog dialog, string caption, string fileName)
    {
      FileName result = null;
      var dialogResult = await dialog.ShowDialogAsync(TextInputDialogOptions.WithFullySelectedFileName(caption, fileName)).ConfigureAwait(false);

      if (dialogResult.UserChoice == DialogUserChoice.OK)
      {
        result = dialogResult.Text.ToFileName();
      }
      return result;
    }
  }

  public static class DialogExtensions
  {
    /// <summary>
    /// Each overload defers ShowDialog to SendWorkAsync, so the returned Task reflects the call
    /// made through the dialog's dispatcher. In the generic forms, the Task carries the dialog's
    /// result.
    /// </summary>
    public static Task ShowDialogAsync(this IDialog dialog) => dialog.SendWorkAsync(() => dialog.ShowDialog(), DispatcherPriority.Normal);
    public static Task<TDialogResult> ShowDialogAsync<TDialogResult>(this IDialog<TDialogResult> dialog) => dialog.SendWorkAsync<TDialogResult>(() => dialog.ShowDialog(), DispatcherPriority.Normal);
    public static Task<TDialogResult> ShowDialogAsync<TDialogResult, TOptions>(this IDialog<TDialogResult, TOptions> dialog, TOptions options) => dialog.SendWorkAsync<TDialogResult>(() => dialog.ShowDialog(options), DispatcherPriority.Normal);
  }

  public static class LoadingDialogExtensions
  {
    static Action<ILoadingDialog> showDialogFunc;

    public static Task<ILoadingDialog> CreateLoadingDialogAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, bool showBorder = false) =>
        presenter.SendWorkAsync(p => p.CreateLoadingDialog(loadingMessage, showBorder), DispatcherPriority.Normal);

    /// <summary>
    /// Inside the dispatched work, the dialog is created, its show is started but not awaited, and
    /// the dialog itself is returned. The returned Task therefore completes with the dialog without
    /// waiting for the show call to finish.
    /// </summary>
    public static Task<ILoadingDialog> ShowLoadingDialogAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, bool showBorder = false) =>
        presenter.SendWorkAsync(service => { var dialog = service.CreateLoadingDialog(loadingMessage, showBorder); dialog.ShowDialogAsync(); return dialog; }, DispatcherPriority.Normal);

    /// <summary>
    /// Has the same shape as ShowLoadingDialogAsync, but the show goes through
    /// ShowDialogWithDelayAsync. For example, with a 500 ms delay the dialog is handed back at once
    /// and only becomes visible about 500 ms later.
    /// </summary>
    public static Task<ILoadingDialog> ShowLoadingDialogWithDelayAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, TimeSpan delay, bool showBorder = false) =>
        presenter.SendWorkAsync(service => { var dialog = service.CreateLoadingDialog(loadingMessage, showBorder); ShowDialogWithDelayAsync(dialog, delay); return dialog; }, DispatcherPriority.Normal);

    /// <summary>
    /// The two cancel-button variants differ only in what a click does: this one cancels
    /// tokenSource, and the next one calls onCancel.
    /// </summary>
    public static Task<ILoadingDialog> ShowLoadingDialogWithCancelButtonAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, CancellationTokenSource tokenSource, bool showBorder = false) =>
        presenter.SendWorkAsync(service => { var dialog = service.CreateLoadingDialog(loadingMessage, showBorder); ShowDialogWithCancelButtonAsync(dialog, tokenSource); return dialog; }, DispatcherPriority.Normal);

    public static Task<ILoadingDialog> ShowLoadingDialogWithCancelButtonAsync(this ILoadingDialogPresenterService presenter, string loadingMessage, Action onCancel, bool showBorder = false) =>
        presenter.SendWorkAsync(service => { var dialog = service.CreateLoadingDialog(loadingMessage, showBorder); ShowDialogWithCancelButtonAsync(dialog, onCancel); return dialog; }, DispatcherPriority.Normal);

    /// <summary>
    /// These overloads fill in the omitted arguments. The message-only forms pass
    /// LoadingDialogStatusMessage.Empty as the status, while the callback forms pass null for the
    /// status, and the callback-only form also passes a null message.
    /// </summary>
    public static void StopLoading(this ILoadingDialog dialog, string doneMessage) => dialog.StopLoading(doneMessage, LoadingDialogStatusMessage.Empty, null);
    public static void StopLoading(this ILoadingDialog dialog, Action onDialogClosed) => dialog.StopLoading(null, null, onDialogClosed);
    public static void StopLoading(this ILoadingDialog dialog, string doneMessage, LoadingDialogStatusMessage statusMessage) => dialog.StopLoading(doneMessage, statusMessage, null);
    public static void StopLoading(this ILoadingDialog dialog, string doneMessage, Action onDialogClosed) => dialog.StopLoading(doneMessage, null, onDialogClosed);
    /// <summary>
    /// Adapts a token source to the Action overload, so a click calls Cancel on it.
    /// </summary>
    public static void ShowDialogWithCancelButton(this ILoadingDialog dialog, CancellationTokenSource tokenSource) => dialog.ShowDialogWithCancelButton(() => tokenSource.Cancel());

    /// <summary>
    /// The Task.Delay continuation runs off the dispatcher, so the show is marshalled back with
    /// BeginInvoke. These methods return before the delay has elapsed.
    /// </summary>
    public static void ShowDialogWithDelay(this ILoadingDialog dialog, TimeSpan delay) => Task.Delay(delay).ContinueWith(t => { dialog.BeginInvoke(() => dialog.ShowDialog(), DispatcherPriority.Normal); });
    public static void ShowDialogWithDelayAndCancelButton(this ILoadingDialog dialog, TimeSpan delay, CancellationTokenSource tokenSource) => Task.Delay(delay).ContinueWith(t => { dialog.BeginInvoke(() => dialog.ShowDialogWithCancelButton(tokenSource), DispatcherPriority.Normal); });
    public static void ShowDialogWithDelayAndCancelButton(this ILoadingDialog dialog, TimeSpan delay, Action onCancelButtonClick) => Task.Delay(delay).ContinueWith(t => { dialog.BeginInvoke(() => dialog.ShowDialogWithCancelButton(onCancelButtonClick), DispatcherPriority.Normal); });

    // Async:
    // Show
    public static Task ShowDialogWithDelayAndCancelButtonAsync(this ILoadingDialog dialog, TimeSpan delay, CancellationTokenSource tokenSource) => dialog.SendWorkAsync(d => ShowDialogWithDelayAndCancelButton(d, delay, tokenSource), DispatcherPriority.Normal);
    /// <summary>
    /// Dispatches the synchronous delay helper, which only schedules the delayed show. The returned
    /// Task therefore completes once the delay is scheduled, not when the dialog appears.
    /// </summary>
    public static Task ShowDialogWithDelayAndCancelButtonAsync(this ILoadingDialog dialog, TimeSpan delay, Action onCancelButtonClick) => dialog.SendWorkAsync(d => ShowDialogWithDelayAndCancelButton(d, delay, onCancelButtonClick), DispatcherPriority.Normal);
    public static Task ShowDialogWithDelayAsync(this ILoadingDialog dialog, TimeSpan delay) => dialog.SendWorkAsync(d => ShowDialogWithDelay(d, delay), DispatcherPriority.Normal);
    public static Task ShowDialogWithCancelButtonAsync(this ILoadingDialog dialog, Action onCancelButtonClick) => dialog.SendWorkAsync(() => dialog.ShowDialogWithCancelButton(onCancelButtonClick), DispatcherPriority.Normal);
    public static Task ShowDialogWithCancelButtonAsync(this ILoadingDialog dialog, CancellationTokenSource tokenSource) => dialog.SendWorkAsync(() => ShowDialogWithCancelButton(dialog, tokenSource), DispatcherPriority.Normal);

    // Update
    public static Task UpdateLoadingMessageAsync(this ILoadingDialog loadingDialog, string message) => loadingDialog.SendWorkAsync(() => loadingDialog.UpdateLoadingMessage(message), DispatcherPriority.Normal);
    /// <summary>
    /// The message is formatted inside the dispatched lambda. For example, ("Copied {0} of {1}", 3,
    /// 10) shows "Copied 3 of 10".
    /// </summary>
    public static Task UpdateLoadingMessageAsync(this ILoadingDialog loadingDialog, string format, params object[] args) => loadingDialog.SendWorkAsync(() => loadingDialog.UpdateLoadingMessage(string.Format(format, args)), DispatcherPriority.Normal);

    // Stop
    public static Task StopLoadingAsync(this ILoadingDialog dialog) => dialog.SendWorkAsync(d => d.StopLoading(), DispatcherPriority.Normal);
    /// <summary>
    /// These overloads mirror the synchronous StopLoading forms on the dispatcher. The callback
    /// overload reuses StopLoading(d, message, onDialogClosed), which passes a null status.
    /// </summary>
    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message) => dialog.SendWorkAsync(d => d.StopLoading(message, LoadingDialogStatusMessage.Empty, null), DispatcherPriority.Normal);
    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message, LoadingDialogStatusMessage statusMessage) => dialog.SendWorkAsync(d => d.StopLoading(message, statusMessage, null), DispatcherPriority.Normal);
    public static Task StopLoadingAsync(this ILoadingDialog dialog, string message, Action onDialogClosed) => dialog.SendWorkAsync(d => StopLoading(d, message, onDialogClosed), DispatcherPriority.Normal);

    // Stop but wait
    public static Task StopLoadingAndWaitToCloseAsync(this ILoadingDialog dialog, string message)
    {
      // Completed only by the dialog's close callback, so the returned Task finishes after the
      // dialog has closed, not when the stop call is dispatched. If the callback is never invoked,
      // the Task never completes.
      var tcs = new TaskCompletionSource<bool>();
      // The SendWorkAsync Task is discarded; callers observe only tcs.Task.
      dialog.SendWorkAsync(d =>
      {
        // SetResult throws InvalidOperationException if the close callback runs a second time on
        // an already completed source.
        d.StopLoading(message, LoadingDialogStatusMessage.Empty, () => tcs.SetResult(true));
      }, DispatcherPriority.Normal);
      return tcs.Task;
    }
  }
}
