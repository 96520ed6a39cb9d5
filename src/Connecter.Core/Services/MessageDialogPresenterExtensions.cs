/*
 * Wraps IMessageDialog and ILoadingDialog with shortcuts that fill a MessageDialogOptions
 * (message, type, button layout, captions, duration, icon, flag) and pass it to ShowDialog.
 * Synchronous helpers call ShowDialog directly. Most Async helpers hand the same call to
 * SendWorkAsync at DispatcherPriority.Normal and return its task. OK buttons are labelled through
 * YesButtonCaption, and the ShowError button-info overload treats a Yes result as OK. Exception
 * overloads show a UserException message found on the exception or its direct inner exception, and
 * a replacement text otherwise.
 */
using Connecter.Messaging;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
    /// <summary>
    /// Contains extenstion methods for IMessageDialog.
    /// </summary>
    public static class MessageDialogPresenterExtensions
    {
        /// <summary>
        /// ShowDialog is wrapped in a delegate for SendWorkAsync, so the caller awaits a
        /// MessageDialogResult instead of calling ShowDialog itself. ShowDialogAsync below does
        /// exactly the same.
        /// </summary>
        public static Task<MessageDialogResult> ShowAsync(this IMessageDialog dialog, MessageDialogOptions options)
        {
            return dialog.SendWorkAsync(() => dialog.ShowDialog(options), DispatcherPriority.Normal);
        }

        /// <summary>
        /// ShowAsync with captions and ShowLearnMoreInfoAsync reach the dialog through these two
        /// identical wrappers.
        /// </summary>
        public static Task<MessageDialogResult> ShowDialogAsync(this IMessageDialog dialog, MessageDialogOptions options)
        {
            return dialog.SendWorkAsync(() => dialog.ShowDialog(options), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Shows an information message box with an OK button.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="message">The message to be shown.</param>
        public static void ShowInfo(this IMessageDialog dialog, string message)
        {
            // Chains through the overloads: TimeSpan.Zero turns auto-hide off here, and the
            // three-argument version then supplies the OK caption.
            dialog.ShowInfo(message, TimeSpan.Zero);
        }

        /// <summary>
        /// Shows an information message box with a custom OK button caption.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="message">The message to be shown.</param>
        /// <param name="okButtonCaption">The caption of the OK button.</param>
        public static void ShowInfo(this IMessageDialog dialog, string message, string okButtonCaption)
        {
            dialog.ShowInfo(message, okButtonCaption, TimeSpan.Zero);
        }

        /// <summary>
        /// Shows an information message box with an OK button.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="message">The message to be shown.</param>
        /// <param name="duration">The timespan until the dialog is closed automatically. Specify zero to disable auto-hide.</param>
        public static void ShowInfo(this IMessageDialog dialog, string message, TimeSpan duration)
        {
            // "OK" is the only place a default caption enters the ShowInfo chain; every shorter
            // overload ends here.
            dialog.ShowInfo(message, "OK", duration);
        }

        /// <summary>
        /// Shows an information message box with a custom OK button caption.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="message">The message to be shown.</param>
        /// <param name="okButtonCaption">The caption of the OK button.</param>
        /// <param name="duration">The timespan until the dialog is closed automatically. Specify zero to disable auto-hide.</param>
        public static void ShowInfo(this IMessageDialog dialog, string message, string okButtonCaption, TimeSpan duration)
        {
            // There is no separate OK caption field, so the OK text goes into YesButtonCaption. No
            // and Cancel captions stay unset because the layout is OK only.
            var dialogOptions = new MessageDialogOptions
            {
                Message = message,
                MessageType = MessageDialogType.Information,
                ButtonOptions = MessageDialogButtonOption.OK,
                YesButtonCaption = okButtonCaption,
                Duration = duration
            };

            // The result is discarded, so ShowInfo callers cannot tell how the dialog was closed.
            dialog.ShowDialog(dialogOptions);
        }

        /// <summary>
        /// Chooses between two layouts: Yes/No, or Yes/No/Cancel when showCancel is true.
        /// cancelButtonCaption is copied even in the two-button case. Duration is never set, so the
        /// options' own default applies.
        /// </summary>
        public static MessageDialogResult Show(
            this IMessageDialog dialog,
            MessageDialogType type,
            string message,
            string yesButtonCaption = "Yes",
            string noButtonCaption = "No",
            bool showCancel = false,
            string cancelButtonCaption = "Cancel")
        {
            var dialogOptions = new MessageDialogOptions()
            {
                Message = message,
                MessageType = type,
                ButtonOptions = showCancel ? MessageDialogButtonOption.YesNoCancel : MessageDialogButtonOption.YesNo,
                YesButtonCaption = yesButtonCaption,
                NoButtonCaption = noButtonCaption,
                CancelButtonCaption = cancelButtonCaption
            };

            return dialog.ShowDialog(dialogOptions);
        }

        /// <summary>
        /// Like Show with the Question type, plus a custom icon and a Duration. The overloads
        /// without a duration reach this point by passing TimeSpan.Zero.
        /// </summary>
        public static MessageDialogResult ShowQuestion(this IMessageDialog dialog, IconID customIconID, string message, TimeSpan duration, string yesButtonCaption = "Yes", string noButtonCaption = "No", bool showCancel = false, string cancelButtonCaption = "Cancel")
        {
            var dialogOptions = new MessageDialogOptions()
            {
                Message = message,
                CustomIconID = customIconID,
                MessageType = MessageDialogType.Question,
                ButtonOptions = showCancel ? MessageDialogButtonOption.YesNoCancel : MessageDialogButtonOption.YesNo,
                YesButtonCaption = yesButtonCaption,
                NoButtonCaption = noButtonCaption,
                CancelButtonCaption = cancelButtonCaption,
                Duration = duration
            };

            return dialog.ShowDialog(dialogOptions);
        }

        public static MessageDialogResult ShowQuestion(this IMessageDialog dialog, string message, TimeSpan duration, string yesButtonCaption = "Yes", string noButtonCaption = "No", bool showCancel = false, string cancelButtonCaption = "Cancel")
        {
            var dialogOptions = new MessageDialogOptions()
            {
                Message = message,
                MessageType = MessageDialogType.Question,
                ButtonOptions = showCancel ? MessageDialogButtonOption.YesNoCancel : MessageDialogButtonOption.YesNo,
                YesButtonCaption = yesButtonCaption,
                NoButtonCaption = noButtonCaption,
                CancelButtonCaption = cancelButtonCaption,
                Duration = duration
            };

            return dialog.ShowDialog(dialogOptions);
        }

        public static MessageDialogResult ShowQuestion(this IMessageDialog dialog, IconID customIconID, string message, string yesButtonCaption = "Yes", string noButtonCaption = "No", bool showCancel = false, string cancelButtonCaption = "Cancel")
        {
            // Forwards with TimeSpan.Zero, so the question stays until answered, per the
            // zero-means-no-auto-hide rule of Duration.
            return dialog.ShowQuestion(customIconID, message, TimeSpan.Zero, yesButtonCaption, noButtonCaption, showCancel, cancelButtonCaption);
        }

        public static MessageDialogResult ShowQuestion(this IMessageDialog dialog, string message, string yesButtonCaption = "Yes", string noButtonCaption = "No", bool showCancel = false, string cancelButtonCaption = "Cancel")
        {
            return dialog.ShowQuestion(message, TimeSpan.Zero, yesButtonCaption, noButtonCaption, showCancel, cancelButtonCaption);
        }

        /// <summary>
        /// Shows an OK button.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public static void ShowError(this IMessageDialog dialog, Exception ex, string replacementMessage)
        {
            // Checks the exception itself, then only one level down. An AggregateException whose
            // first inner exception is a UserException shows that UserException's message. A
            // UserException nested two levels deep falls back to replacementMessage.
            var usrEx = ex as UserException;
            if (usrEx == null)
                usrEx = ex.InnerException as UserException;

            var message = (usrEx == null) ? replacementMessage : usrEx.Message;
            dialog.ShowError(message, "OK");
        }

        public static void ShowError(this IMessageDialog dialog, string message, string okButtonCaption = "OK")
        {
            var dialogOptions = new MessageDialogOptions
            {
                Message = message,
                MessageType = MessageDialogType.Error,
                ButtonOptions = MessageDialogButtonOption.OK,
                YesButtonCaption = okButtonCaption
            };

            dialog.ShowDialog(dialogOptions);
        }

        /// <summary>
        /// Shows an OK button and a contact support button which sends the feedback message.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="messageMediator">Serivce to let us send feedback app messages within the app</param>
        /// <param name="message">The message to be shown.</param>
        public static void ShowErrorWithContantSupportButton(this IMessageDialog dialog, IMessageMediator messageMediator, string message)
        {
            // The support button is passed as the No button, which selects the YesNo layout. Only
            // a No result sends OpenFeedbackerMessage through the mediator; OK has no action.
            dialog.ShowError(message,
                okButtonInfo: new MessageDialogButtonInfo("OK"),
                noButtonInfo: new MessageDialogButtonInfo("Contact Our Support", () =>
                {
                    messageMediator.SendMessage("OpenFeedbackerMessage");
                }));
        }

        /// <summary>
        /// Async twin of the method above: the same button pair goes through ShowErrorAsync, so the
        /// message is sent only when the dispatched dialog returns No.
        /// </summary>
        public static Task ShowErrorWithContantSupportButtonAsync(this IMessageDialog dialog, IMessageMediator messageMediator, string message)
        {
            return dialog.ShowErrorAsync(message,
                okButtonInfo: new MessageDialogButtonInfo("OK"),
                noButtonInfo: new MessageDialogButtonInfo("Contact Our Support", () =>
                {
                    messageMediator.SendMessage("OpenFeedbackerMessage");
                }));
        }

        public static void ShowError(
            this IMessageDialog dialog,
            string message,
            MessageDialogButtonInfo okButtonInfo,
            MessageDialogButtonInfo noButtonInfo = null,
            MessageDialogButtonInfo cancelButtonInfo = null)
        {
            // The OK caption is always taken from okButtonInfo. The other captions are copied only
            // for infos that are supplied.
            var dialogOptions = new MessageDialogOptions
            {
                Message = message,
                MessageType = MessageDialogType.Error,
                YesButtonCaption = okButtonInfo.Caption
            };

            if (noButtonInfo != null)
                dialogOptions.NoButtonCaption = noButtonInfo.Caption;
            if (cancelButtonInfo != null)
                dialogOptions.CancelButtonCaption = cancelButtonInfo.Caption;

            // Layout mapping: ok alone gives OK; ok plus cancel gives OKCancel; ok plus no gives
            // YesNo, whether or not cancel is also given.
            if (noButtonInfo == null && cancelButtonInfo == null)
                dialogOptions.ButtonOptions = MessageDialogButtonOption.OK;
            else if (noButtonInfo == null)
                dialogOptions.ButtonOptions = MessageDialogButtonOption.OKCancel;
            else
                dialogOptions.ButtonOptions = MessageDialogButtonOption.YesNo;

            MessageDialogResult result = dialog.ShowDialog(dialogOptions);

            // The OK button comes back as Yes, so okButtonInfo's action runs on Yes. No runs
            // noButtonInfo's action and Cancel runs cancelButtonInfo's. Any other result runs
            // nothing, and null actions are skipped.
            if (result == MessageDialogResult.Yes)
            {
                if (okButtonInfo.OnClicked != null)
                    okButtonInfo.OnClicked();
            }
            else if (result == MessageDialogResult.No)
            {
                if (noButtonInfo.OnClicked != null)
                    noButtonInfo.OnClicked();
            }
            else if (result == MessageDialogResult.Cancel && cancelButtonInfo.OnClicked != null)
            {
                cancelButtonInfo.OnClicked();
            }
        }

        /// <summary>
        /// Single-button warning. Unlike ShowInfo and ShowError, it returns the dialog result,
        /// which ShowWarnAsync passes on.
        /// </summary>
        public static MessageDialogResult ShowWarn(this IMessageDialog dialog, string message, string okButtonCaption = "OK")
        {
            var dialogOptions = new MessageDialogOptions()
            {
                Message = message,
                MessageType = MessageDialogType.Warning,
                ButtonOptions = MessageDialogButtonOption.OK,
                YesButtonCaption = okButtonCaption
            };

            return dialog.ShowDialog(dialogOptions);
        }

        /// <summary>
        /// Two-button warning. The Yes caption defaults to OK here but to Yes in the two Async
        /// wrappers below. flagOptions is passed through as given, null by default.
        /// </summary>
        public static MessageDialogResult ShowQuestionWithWarning(this IMessageDialog dialog, string message, string okButtonCaption = "OK", string noButtonCaption = "No", MessageDialogFlagOptions flagOptions = null)
        {
            var dialogOptions = new MessageDialogOptions
            {
                Message = message,
                MessageType = MessageDialogType.Warning,
                ButtonOptions = MessageDialogButtonOption.YesNo,
                NoButtonCaption = noButtonCaption,
                YesButtonCaption = okButtonCaption,
                FlagOptions = flagOptions,
            };

            return dialog.ShowDialog(dialogOptions);
        }

        public static Task<MessageDialogResult> ShowQuestionWithWarningAsync(this IMessageDialog dialog, string message, string okButtonCaption = "Yes", string noButtonCaption = "No")
        {
            return dialog.SendWorkAsync(
                () => dialog.ShowQuestionWithWarning(message, okButtonCaption, noButtonCaption),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Differs from ShowQuestionWithWarningAsync only by passing
        /// MessageDialogFlagOptions.DontShowAgain() as the flag options.
        /// </summary>
        public static Task<MessageDialogResult> ShowQuestionWithWarningAndDontShowAgainAsync(this IMessageDialog dialog, string message, string okButtonCaption = "Yes", string noButtonCaption = "No")
        {
            return dialog.SendWorkAsync(
                () => dialog.ShowQuestionWithWarning(message, okButtonCaption, noButtonCaption, MessageDialogFlagOptions.DontShowAgain()),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Schedules the synchronous ShowWarn, so the task completes with the same result ShowWarn
        /// returns.
        /// </summary>
        public static Task<MessageDialogResult> ShowWarnAsync(this IMessageDialog dialog, string message, string okButtonCaption = "OK")
        {
            return dialog.SendWorkAsync(
                () => dialog.ShowWarn(message, okButtonCaption),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Only the caption changes: the single warning button reads Got it instead of OK.
        /// </summary>
        public static Task<MessageDialogResult> ShowWarnWithGotItButtonAsync(this IMessageDialog dialog, string message)
        {
            return dialog.ShowWarnAsync(message, "Got it");
        }

        /// <summary>
        /// Builds the same options as Show but awaits ShowDialogAsync. ConfigureAwait(false) means
        /// the return after the await need not resume on the caller's context.
        /// </summary>
        public static async Task<MessageDialogResult> ShowAsync(
            this IMessageDialog dialog,
            MessageDialogType type,
            string message,
            string yesButtonCaption = "Yes",
            string noButtonCaption = "No",
            bool showCancel = false,
            string cancelButtonCaption = "Cancel")
        {
            var dialogOptions = new MessageDialogOptions()
            {
                Message = message,
                MessageType = type,
                ButtonOptions = showCancel ? MessageDialogButtonOption.YesNoCancel : MessageDialogButtonOption.YesNo,
                YesButtonCaption = yesButtonCaption,
                NoButtonCaption = noButtonCaption,
                CancelButtonCaption = cancelButtonCaption
            };

            return await dialog.ShowDialogAsync(dialogOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Same unwrapping as ShowError(ex, ...): the exception and then its direct InnerException
        /// are checked for a UserException whose message replaces replacementMessage.
        /// </summary>
        public static void StopLoading(this ILoadingDialog dialog, Exception ex, string replacementMessage)
        {
            var usrEx = ex as UserException;
            if (usrEx == null)
                usrEx = ex.InnerException as UserException;

            var message = (usrEx == null) ? replacementMessage : usrEx.Message;
            dialog.StopLoading(message);
        }

        public static Task StopLoadingAsync(this ILoadingDialog dialog, Exception ex, string replacementMessage)
        {
            // The UserException lookup sits inside the delegate, so it is part of the work handed
            // to SendWorkAsync together with StopLoading.
            return dialog.SendWorkAsync(() =>
            {
                var usrEx = ex as UserException;
                if (usrEx == null)
                    usrEx = ex.InnerException as UserException;

                var message = (usrEx == null) ? replacementMessage : usrEx.Message;
                dialog.StopLoading(message);
            }, DispatcherPriority.Normal);
        }

        public static Task ShowErrorAsync(this IMessageDialog dialog, string message)
        {
            // The delegate calls the static ShowError with its own d argument. The three
            // ShowErrorAsync overloads each schedule their synchronous counterpart this way.
            return dialog.SendWorkAsync(d => ShowError(d, message, "OK"), DispatcherPriority.Normal);
        }

        public static Task ShowErrorAsync(this IMessageDialog dialog, Exception ex, string replacementMessage)
        {
            // Reuses the one-level UserException unwrapping of ShowError(ex, replacementMessage)
            // inside the scheduled work.
            return dialog.SendWorkAsync(d => ShowError(d, ex, replacementMessage), DispatcherPriority.Normal);
        }

        public static Task ShowErrorAsync(
            this IMessageDialog dialog,
            string message,
            MessageDialogButtonInfo okButtonInfo,
            MessageDialogButtonInfo noButtonInfo = null,
            MessageDialogButtonInfo cancelButtonInfo = null)
        {
            // Button actions run inside the scheduled work, after ShowDialog returns, because the
            // synchronous ShowError invokes them.
            return dialog.SendWorkAsync(d => ShowError(d, message, okButtonInfo, noButtonInfo, cancelButtonInfo), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Builds the same OK and Contact Our Support pair as
        /// ShowErrorWithContantSupportButtonAsync, with identical behaviour.
        /// </summary>
        public static Task ShowErrorWithContactSupportAsync(this IMessageDialog dialog, IMessageMediator messageMediator, string message)
        {
            return dialog.ShowErrorAsync(message,
                okButtonInfo: new MessageDialogButtonInfo("OK"),
                noButtonInfo: new MessageDialogButtonInfo("Contact Our Support", () =>
                {
                    messageMediator.SendMessage("OpenFeedbackerMessage");
                }));
        }

        /// <summary>
        /// A call with only a message binds here rather than to the overload below, because C#
        /// prefers the candidate that needs no default arguments. This overload shows an OK-only
        /// dialog through ShowInfo.
        /// </summary>
        public static Task ShowInfoAsync(this IMessageDialog dialog, string infoMessage)
        {
            return dialog.SendWorkAsync(d => ShowInfo(d, infoMessage), DispatcherPriority.Normal);
        }

        public static Task<MessageDialogResult> ShowInfoAsync(
            this IMessageDialog dialog,
            string infoMessage,
            string yesButtonCaption = "Yes",
            string noButtonCaption = "No",
            string cancelButtonCaption = null)
        {
            // showCancel follows IsNotNullOrEmpty on the caption, which decides between the Yes/No
            // and Yes/No/Cancel layouts built in ShowAsync.
            var showCancelButton = cancelButtonCaption.IsNotNullOrEmpty();

            return dialog.ShowAsync(
                MessageDialogType.Information,
                infoMessage,
                yesButtonCaption,
                noButtonCaption,
                showCancelButton,
                cancelButtonCaption);
        }

        /// <summary>
        /// The icon comes from casting a fixed string to IconID, so this OK-only dialog always
        /// carries that icon. The caption defaults to Got it.
        /// </summary>
        public static Task<MessageDialogResult> ShowInfoWithGotItButtonAsync(this IMessageDialog dialog, string message, string yesButtonCaption = "Got it")
        {
            return dialog.SendWorkAsync(
                d =>
                {
                    var dialogOptions = new MessageDialogOptions()
                    {
                        MessageType = MessageDialogType.Information,
                        ButtonOptions = MessageDialogButtonOption.OK,
                        YesButtonCaption = yesButtonCaption,
                        Message = message,
                        CustomIconID = (IconID)"InfoIconGeometry"
                    };

                    return dialog.ShowDialog(dialogOptions);
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Adds a flag with flagCaption, aligned left, to an OK-only info dialog. customIconID is
        /// passed as given, null by default.
        /// </summary>
        public static Task<MessageDialogResult> ShowInfoWithDontShowAgainAsync(this IMessageDialog dialog, string message, string yesButtonCaption = "Got it", string flagCaption = "Don't show again", IconID customIconID = null)
        {
            return dialog.SendWorkAsync(
                d =>
                {
                    var dialogOptions = new MessageDialogOptions()
                    {
                        MessageType = MessageDialogType.Information,
                        ButtonOptions = MessageDialogButtonOption.OK,
                        YesButtonCaption = yesButtonCaption,
                        Message = message,
                        FlagOptions = new MessageDialogFlagOptions(flagCaption, UIControlHorizontalAlignment.Left),
                        CustomIconID = customIconID
                    };

                    return dialog.ShowDialog(dialogOptions);
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Schedules the synchronous ShowQuestion, which passes TimeSpan.Zero as Duration. The
        /// Yes/No or Yes/No/Cancel result becomes the task's result.
        /// </summary>
        public static Task<MessageDialogResult> ShowQuestionAsync(
            this IMessageDialog dialog,
            string message,
            string yesButtonCaption = "Yes",
            string noButtonCaption = "No",
            bool showCancel = false,
            string cancelButtonCaption = "Cancel")
        {
            return dialog.SendWorkAsync(
                d => ShowQuestion(d, message, yesButtonCaption, noButtonCaption, showCancel, cancelButtonCaption),
                DispatcherPriority.Normal);
        }

        public static Task<MessageDialogResult> ShowQuestionAsync(
            this IMessageDialog dialog,
            IconID customIconID,
            string message,
            string yesButtonCaption = "Yes",
            string noButtonCaption = "No",
            bool showCancel = false,
            string cancelButtonCaption = "Cancel")
        {
            // Same as the overload above, but routed through the ShowQuestion overload that sets
            // CustomIconID.
            return dialog.SendWorkAsync(
                d => ShowQuestion(d, customIconID, message, yesButtonCaption, noButtonCaption, showCancel, cancelButtonCaption),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Fixed-text error with only an OK button, scheduled through ShowErrorAsync(message).
        /// </summary>
        public static Task ShowInsufficientPermissionsAync(this IMessageDialog messageDialog)
        {
            return messageDialog.ShowErrorAsync("You don't have permissions to perform this action");
        }

        /// <summary>
        /// These four notices differ only in text. Each one shows the Learn more / Close dialog
        /// from ShowLearnMoreInfoAsync.
        /// </summary>
        public static Task ShowCustomPropertiesNotAvailableMessageAsync(this IMessageDialog messageDialog)
        {
            return messageDialog.ShowLearnMoreInfoAsync("This feature is exclusively available for Connecter Server teams.");
        }

        public static Task ShowWorkflowsNotAvailableNotificationAsync(this IMessageDialog messageDialog)
        {
            return messageDialog.ShowLearnMoreInfoAsync("Create and use custom workflows for your collaborative production tracking.\n\nGet with Connecter Server.");
        }

        public static Task ShowFeedbackNotAvailableNotificationAsync(this IMessageDialog messageDialog)
        {
            return messageDialog.ShowLearnMoreInfoAsync("Use Feedback for collaborative commenting and visual markups on assets.\n\nGet with Connecter Server.");
        }

        public static Task ShowVersionControlNotAvailableMessageAsync(this IMessageDialog messageDialog)
        {
            return messageDialog.ShowLearnMoreInfoAsync("Version Control system for empowered production and review workflows.\n\nGet with Connecter Server.");
        }

        public static async Task ShowLearnMoreInfoAsync(this IMessageDialog messageDialog, string message)
        {
            // Starts from the YesNoInformation preset and then replaces both captions before the
            // dialog is shown.
            var dialogOptions = MessageDialogOptions.YesNoInformation(message);
            dialogOptions.YesButtonCaption = "Learn more";
            dialogOptions.NoButtonCaption = "Close";

            var result = await messageDialog.ShowAsync(dialogOptions);
            // Only Yes, the Learn more button, opens the product page through
            // WindowsUtils.TryOpenUrl. Close or any other result ends the method with no further
            // action.
            if (result == MessageDialogResult.Yes)
            {
                WindowsUtils.TryOpenUrl("https://www.vendor.example/connecter/server/");
            }
        }
    }
}
