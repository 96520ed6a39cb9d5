/*
 * Describes a question dialog whose text, captions, cancel-button visibility and duration are
 * fixed by the constructor. Only DialogResult can change afterwards. The constructor never assigns
 * it, so it starts at the enum's default value.
 */
namespace Connecter
{
    using System;
    using Connecter.Services;

    public class ShowQuestionMessage
    {
        public string Message { get; private set; }

        public string YesButtonCaption { get; private set; }

        public string NoButtonCaption { get; private set; }

        public string CancelButtonCaption { get; private set; }

        public bool ShowCancelButton { get; private set; }

        public MessageDialogResult DialogResult { get; set; }

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The cancel caption is stored even when showCancelButton is false.
        /// </summary>
        public ShowQuestionMessage(string message, string yesButtonCaption, string noButtonCaption, bool showCancelButton, string cancelButtonCaption, TimeSpan duration)
        {
            Message = message;
            YesButtonCaption = yesButtonCaption;
            NoButtonCaption = noButtonCaption;
            ShowCancelButton = showCancelButton;
            Duration = duration;
            CancelButtonCaption = cancelButtonCaption;
        }
    }
}
