/*
 * Deletes a batch of items from the file system, either to the recycle bin or permanently, and
 * asks the user for confirmation along the way. ExecuteAsync drives the flow: an optional check
 * for mixed network and local paths, then a confirmation unless DoNotAskUser is set, then a
 * sequential deletion behind a cancellable loading dialog. The shared flag mMoveToRecycleBin is
 * copied from the parameters at the start of ExecuteAsync. The network check may turn it off, and
 * later it selects the messages and the kind of deletion. Items that are not processed because of
 * a refusal or cancellation get a canceled-by-user result.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Items.CopyMoveFiles.Actions
{
  internal class DeleteMultipleItemsAction
  {
    readonly IItemsManager mItemsManager;
    readonly IMessageDialog mMessageDialog;
    readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
    readonly DeleteMultipleItemsActionParams mParams;

    /// <summary>
    /// Working copy of the parameter's recycle-bin choice; it is cleared when every item is on a
    /// network path.
    /// </summary>
    bool mMoveToRecycleBin;
    /// <summary>
    /// Written after an await and read after another; with ConfigureAwait(false) those
    /// continuations may run on different threads.
    /// </summary>
    volatile bool mIsCanceledByUser;

    public DeleteMultipleItemsAction
    (
      IItemsManager itemsManager,
      IMessageDialog messageDialog,
      ILoadingDialogPresenterService loadingDialogPresenterService,
      DeleteMultipleItemsActionParams prms
    )
    {
      mItemsManager = itemsManager;
      mMessageDialog = messageDialog;
      mLoadingDialogPresenterService = loadingDialogPresenterService;
      mParams = prms; 
    }

    public async Task<IEnumerable<DeleteItemResult>> ExecuteAsync()
    {
      mMoveToRecycleBin = mParams.MoveToRecycleBin;
      if (mMoveToRecycleBin)
      {
        // The network check only matters when recycling is requested, since permanent deletion
        // behaves the same for both kinds of path.
        await AskUserToDeleteFilesIfThereAreNetworkLocationsAsync().ConfigureAwait(false);
      }

      IEnumerable<DeleteItemResult> results;
      // Set only by the mixed-location prompt, so a refusal there skips the normal confirmation
      // entirely.
      if (mIsCanceledByUser)
      {
        results = mParams.Items.Select(i => DeleteItemResult.CanceledByUser(i)).ToArray();
      }
      else
      {
        MessageDialogResult dialogResult = await AskUserToContinueIfNecessaryAsync().ConfigureAwait(false);
        if (dialogResult == MessageDialogResult.Yes)
        {
          results = await DeleteItemsAsync().ConfigureAwait(false);
        }
        else
        {
          results = mParams.Items.Select(i => DeleteItemResult.CanceledByUser(i)).ToArray();
        }
      }

      return results;
    }

    async Task AskUserToDeleteFilesIfThereAreNetworkLocationsAsync()
    {
      // For items [local, network] the flags become mixed on the second item, so the question is
      // asked once and the scan stops; for all-network items no question is asked.
      var mixed = false;
      var hasNetworkPath = false;
      var hasNoNetworkPath = false;
      foreach (IBaseItem item in mParams.Items)
      {
        var isNetworkPath = item.FilePath.IsNetworkPath;
        hasNetworkPath |= isNetworkPath;
        hasNoNetworkPath |= !isNetworkPath;

        mixed = hasNetworkPath && hasNoNetworkPath;
        if (mixed)
        {
          MessageDialogResult result = await mMessageDialog
            .ShowQuestionWithWarningAsync(
                        "There are files from network and local locations.\n\nFiles from network locations cannot be sent to the recycle bin\nand will be deleted permanently.\n\nDo you wish to proceed?",
                        "Yes",
                        "No"
                        )
            .ConfigureAwait(false);

          // Only an explicit No cancels; with Yes the recycle-bin flag stays set.
          mIsCanceledByUser = result == MessageDialogResult.No;
          break;
        }
      }

      // All items are on network paths, so recycling is turned off silently and the later
      // confirmation text reflects permanent deletion.
      if (!mixed && hasNetworkPath)
      {
        mMoveToRecycleBin = false;
      }
    }

    async Task<MessageDialogResult> AskUserToContinueIfNecessaryAsync()
    {
      // With this flag the confirmation is skipped and treated as Yes.
      if (mParams.Options.HasFlag(DeleteItemsActionOptions.DoNotAskUser))
      {
        return MessageDialogResult.Yes;
      }

      string message = QuestionMessages.GetDeleteFilesconfirmation(mMoveToRecycleBin, mParams.Items.Count());
      MessageDialogResult result = await mMessageDialog.ShowQuestionWithWarningAsync(message,
                                                                                     "Yes",
                                                                                     "No")
                                                       .ConfigureAwait(false);
      return result;
    }

    async Task<IEnumerable<DeleteItemResult>> DeleteItemsAsync()
    {
      var results = new List<DeleteItemResult>();

      ILoadingDialog loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync($"{(mMoveToRecycleBin ? "Moving to recycle bin" : "Deleting")} {mParams.Items.Count()} files", false).ConfigureAwait(false);
      var cancellationTokenSource = new CancellationTokenSource();
      CancellationToken token = cancellationTokenSource.Token;
      // Not awaited: the cancel dialog stays open while deletion runs, and its button signals the
      // token source.
      loadingDialog.ShowDialogWithCancelButtonAsync(cancellationTokenSource);

      try
      {
        try
        {
          await DeleteItemsAsync(loadingDialog, results, token).ConfigureAwait(false);
        }
        catch (System.OperationCanceledException)
        {
          // Cancellation from the dialog surfaces here; items not yet recorded are marked canceled
          // so the caller still gets a result for every item.
          TheRestOfDeletionsAreCancelled(results);
        }
      }
      finally
      {
        // Runs in finally so the dialog closes even if a deletion step throws something other than
        // cancellation.
        loadingDialog.StopLoadingAsync();
      }

      return results;
    }

    async Task DeleteItemsAsync(ILoadingDialog loadingDialog, List<DeleteItemResult> results, CancellationToken token)
    {
      string messageFormat = QuestionMessages.GetDeletingFilesMessageFormat(mMoveToRecycleBin, mParams.Items.Count());
      var processed = 0;
      foreach (IBaseItem item in mParams.Items)
      {
        // Checked only between items, so a delete already in progress finishes before cancellation
        // takes effect.
        token.ThrowIfCancellationRequested();

        // The counter is 1-based: while the third item is deleted, the format receives 3.
        await loadingDialog.UpdateLoadingMessageAsync(string.Format(messageFormat, ++processed)).ConfigureAwait(false);

        DeleteItemResult result = await TryDeleteItemAsync(item).ConfigureAwait(false);
        if (result.HasFailed)
        {
          MessageDialogResult dialogResult = await mMessageDialog.ShowQuestionWithWarningAsync(QuestionMessages.DeleteFileFailedContinue(mMoveToRecycleBin, item.FileName),
                                                                                                "Yes",
                                                                                                "No"
                                                                                                ).ConfigureAwait(false);

          // The loop breaks before the current result is added, so the failed item is among those
          // recorded as canceled.
          if (dialogResult == MessageDialogResult.No)
          {
            TheRestOfDeletionsAreCancelled(results);
            break;
          }
        }
        results.Add(result);
      }
    }

    void TheRestOfDeletionsAreCancelled(List<DeleteItemResult> results)
    {
      foreach (IBaseItem item in mParams.Items)
      {
        // Matches on the item's Equals, so only items without any recorded result are added.
        if (!results.Any(r => r.Item.Equals(item)))
        {
          results.Add(DeleteItemResult.CanceledByUser(item));
        }
      }
    }

    async Task<DeleteItemResult> TryDeleteItemAsync(IBaseItem item)
    {
      DeleteItemResult result = null;
      try
      {
        await mItemsManager.DeleteItemFromFSAsync(item, mMoveToRecycleBin).ConfigureAwait(false);
        result = DeleteItemResult.Successful(item);
      }
      catch (System.Exception ex)
      {
        // The exception is kept in the result and logged rather than rethrown, so the loop can ask
        // whether to continue.
        result = DeleteItemResult.Failed(item, ex);

        Log.Error(ex, "Error while deleting {0}", item.FilePath.FullPath);
      }

      return result;
    }
  }
}
