/*
 * Deletes one item after an optional confirmation and turns the outcome into a DeleteItemResult.
 * ExecuteAsync first asks the user unless the DoNotAskUser option is set, then deletes through the
 * items manager only on a Yes answer. A failed delete is logged and reported in an error dialog,
 * then returned as a Failed result instead of thrown, so callers get a result rather than an
 * exception from the delete.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Model.Items.CopyMoveFiles.Actions
{
    using Services;
    using MessageDialogResult = Services.MessageDialogResult;
    using sybelio.Diagnostics;

    internal class DeleteSingleItemAction
    {
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly DeleteSingleFileActionParams mParams;
        public DeleteSingleItemAction(
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            DeleteSingleFileActionParams prms)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mParams = prms;
        }
        public async Task<DeleteItemResult> ExecuteAsync()
        {
            var res = await AskUserToContinueIfNecessaryAsync()
                        .ConfigureAwait(false);
            if (res == MessageDialogResult.Yes)
            {
                return await TryDeleteFileAsync()
                            .ConfigureAwait(false);
            }
            // No, or any answer other than Yes, cancels without touching the file system.
            return DeleteItemResult.CanceledByUser(mParams.Item);
        }
        private async Task<MessageDialogResult> AskUserToContinueIfNecessaryAsync()
        {
            // HasFlag also matches when DoNotAskUser is combined with other flags; skipping the
            // dialog counts as a Yes.
            if (mParams.Options.HasFlag(DeleteItemsActionOptions.DoNotAskUser))
            {
                return MessageDialogResult.Yes;
            }
            // The message wording depends on whether the item goes to the recycle bin.
            var msg = QuestionMessages.GetDeleteFileMessage(
                mParams.MoveToRecycleBin,
                mParams.Item.FileName);
            return await mMessageDialog.ShowQuestionWithWarningAsync(msg, "Yes", "No").ConfigureAwait(false);
        }
        private async Task<DeleteItemResult> TryDeleteFileAsync()
        {
            DeleteItemResult res;
            try
            {
                await mItemsManager.DeleteItemFromFSAsync(mParams.Item, mParams.MoveToRecycleBin).ConfigureAwait(false);
                res = DeleteItemResult.Successful(mParams.Item);
            }
            catch (Exception ex)
            {
                // Log and notify first, then wrap the exception in the result so the caller can
                // still carry on.
                ProcessException(ex);
                res = DeleteItemResult.Failed(mParams.Item, ex);
            }
            return res;
        }
        private void ProcessException(Exception ex)
        {
            // Picks the log text and dialog message by the delete mode.
            if (!mParams.MoveToRecycleBin)
            {
                Log.Error(ex, "Error while deleting {0} from FS", mParams.Item.FilePath);
                mMessageDialog.ShowErrorAsync(ex, "Could not delete file.\nSomething went very wrong ...");
                return;
            }
            Log.Error(ex, "Error while moving {0} to recycle bin", mParams.Item.FilePath);
            mMessageDialog.ShowErrorAsync(ex, "Could not move file to Recycle bin.\nSomething went very wrong ...");
        }
    }
}
