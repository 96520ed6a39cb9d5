/*
 * Mutable description of a message dialog. Every property has a public setter, so senders adjust
 * only what differs from the constructor's defaults: Yes/No/Cancel captions, YesNoCancel options,
 * zero duration, the default escape target and no result.
 */
namespace Connecter
{
    using System;
    using Connecter.Services;

    public class ShowMessageDialogMessage
    {
        public string Message { get; set; }

        public MessageDialogOption Options { get; set; }

        public MessageDialogType DialogType { get; set; }

        public TimeSpan Duration { get; set; }

        public string YesButtonCaption { get; set; }

        public string NoButtonCaption { get; set; }

        public string CancelButtonCaption { get; set; }

        public MessageDialogResult DialogResult { get; set; }

        public EscapeButtonTarget EscapeButtonTarget { get; set; }

        public ShowMessageDialogMessage()
        {
            YesButtonCaption = "Yes";
            NoButtonCaption = "No";
            CancelButtonCaption = "Cancel";
            Duration = TimeSpan.Zero;
            // DialogResult starts as None until something assigns a real answer.
            DialogResult = MessageDialogResult.None;
            Options = MessageDialogOption.YesNoCancel;
            EscapeButtonTarget = EscapeButtonTarget.Default;
        }
    }
}
