/*
 * Decides during application shutdown whether closing may go ahead. When feedback local storage
 * reports saved draft comments, the user gets a warning question; otherwise shutdown continues
 * with no prompt. It is a non-shared composition part exported as a shutdown condition, and it
 * receives the dialog service and the storage through its importing constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Services;

namespace Connecter.Components.Feedback
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IShutDownCondition))]
    internal class FeedbackApplicationShutdownCondition : IShutDownCondition
    {
        #region Private fields

        private readonly IMessageDialog mMessageDialog;
        private readonly IFeedbackLocalStorage mFeedbackLocalStorage;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public FeedbackApplicationShutdownCondition(IMessageDialog messageDialog, IFeedbackLocalStorage feedbackLocalStorage)
        {
            mMessageDialog = messageDialog;
            mFeedbackLocalStorage = feedbackLocalStorage;
        }

        #endregion

        #region IShutDownCondition

        public async Task<ShutdownAction> ExecuteAsync()
        {
            // Enumeration and read errors are logged inside HasSavedDraftCommentsAsync and come
            // back as false, so a failing check lets shutdown continue with no prompt.
            if (await mFeedbackLocalStorage.HasSavedDraftCommentsAsync().ConfigureAwait(false))
            {
                var result = await mMessageDialog.ShowQuestionWithWarningAsync
                    (
                    "You have Draft comments that will be lost if you close Connecter now!\n\n" +
                    "Click the \"Let me check\" button if you want to stay in Connecter and\n\n" +
                    "review your drafts. Click \"Ignore and close\" to leave Connecter.",
                    "Let me check!",
                    "Ignore and close"
                ).ConfigureAwait(false);
                // Only MessageDialogResult.No lets shutdown continue; any other dialog result
                // stops it.
                return result == MessageDialogResult.No ? ShutdownAction.ContinueShutdown : ShutdownAction.StopShutdown;
            }
            return ShutdownAction.ContinueShutdown;
        }

        #endregion
    }
}
