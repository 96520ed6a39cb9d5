/*
 * Option bags for a message dialog. MessageDialogOptions holds the text, type, button set,
 * captions, duration, icon and an optional MessageDialogFlagOptions. The parameterless constructor
 * always runs SetDefaults first, and each static factory builds on it and then overrides only what
 * differs. YesNoQuestion and YesNoInformation both chain through Question, so changes to Question
 * reach both.
 */
using System;

namespace Connecter.Services
{
    public class MessageDialogOptions
    {
        public string Message { get; set; }

        public MessageDialogType MessageType { get; set; }

        public MessageDialogButtonOption ButtonOptions { get; set; }

        public EscapeButtonTarget EscapeButtonTarget { get; set; }

        public string YesButtonCaption { get; set; }

        public string NoButtonCaption { get; set; }

        public string CancelButtonCaption { get; set; }

        /// <summary>
        /// Starts at MessageDialogDefaultOptions.Duration, which is TimeSpan.Zero.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Not touched by SetDefaults, so it keeps its type's default unless assigned;
        /// YesNoInformation is the only factory that sets it.
        /// </summary>
        public IconID CustomIconID { get; set; }

        /// <summary>
        /// Stays null unless assigned; among the factories, only YesNoQuestion and YesNoInformation
        /// set it.
        /// </summary>
        public MessageDialogFlagOptions FlagOptions { get; set; }

        public static MessageDialogOptions Information(
            string message,
            MessageDialogButtonOption buttonOptions = MessageDialogButtonOption.OK)
        {
            return new MessageDialogOptions()
            {
                Message = message,
                ButtonOptions = buttonOptions,
                MessageType = MessageDialogType.Information
            };
        }

        /// <summary>
        /// Keeps the OK button set but changes YesButtonCaption to "Got it"; which button shows
        /// that caption is left to the dialog.
        /// </summary>
        public static MessageDialogOptions GotItInformation(string message)
        {
            return new MessageDialogOptions()
            {
                Message = message,
                ButtonOptions = MessageDialogButtonOption.OK,
                YesButtonCaption = "Got it",
                MessageType = MessageDialogType.Information
            };
        }

        /// <summary>
        /// Built as a yes/no question, so MessageType stays Question; only the icon changes, to the
        /// "InfoIconGeometry" key.
        /// </summary>
        public static MessageDialogOptions YesNoInformation(
            string message,
            MessageDialogFlagOptions flagOptions = null)
        {
            var options = YesNoQuestion(message, flagOptions);
            options.CustomIconID = "InfoIconGeometry";

            return options;
        }

        public static MessageDialogOptions Question(
            string message,
            MessageDialogButtonOption buttonOptions = MessageDialogButtonOption.YesNo)
        {
            return new MessageDialogOptions()
            {
                Message = message,
                ButtonOptions = buttonOptions,
                MessageType = MessageDialogType.Question
            };
        }

        public static MessageDialogOptions Warning(
            string message,
            MessageDialogButtonOption buttonOptions = MessageDialogButtonOption.OK)
        {
            return new MessageDialogOptions()
            {
                Message = message,
                ButtonOptions = buttonOptions,
                MessageType = MessageDialogType.Warning
            };
        }

        public static MessageDialogOptions Error(
            string message,
            MessageDialogButtonOption buttonOptions = MessageDialogButtonOption.OK)
        {
            return new MessageDialogOptions()
            {
                Message = message,
                ButtonOptions = buttonOptions,
                MessageType = MessageDialogType.Error
            };
        }

        /// <summary>
        /// Passes YesNo explicitly and then attaches flagOptions. A null flagOptions leaves
        /// FlagOptions null, as the defaults do.
        /// </summary>
        public static MessageDialogOptions YesNoQuestion(
            string message,
            MessageDialogFlagOptions flagOptions = null)
        {
            var options = Question(
                message,
                MessageDialogButtonOption.YesNo);

            options.FlagOptions = flagOptions;

            return options;
        }

        /// <summary>
        /// Every instance, including those built by the factories, starts from the same defaults.
        /// </summary>
        public MessageDialogOptions()
        {
            this.SetDefaults();
        }

        private void SetDefaults()
        {
            this.Message = string.Empty;
            this.MessageType = MessageDialogType.Information;
            this.ButtonOptions = MessageDialogButtonOption.OK;
            // The namespace qualifier makes this refer to the enum type rather than the property
            // of the same name.
            this.EscapeButtonTarget = Services.EscapeButtonTarget.Default;
            this.YesButtonCaption = "Yes";
            this.NoButtonCaption = "No";
            this.CancelButtonCaption = "Cancel";
            this.Duration = MessageDialogDefaultOptions.Duration;
        }
    }

    /// <summary>
    /// Describes an extra flag shown with the message: its caption, initial value and alignment.
    /// The DontShowAgain and DontAskAgain families differ only in caption, and each overload falls
    /// through to its two-argument form, with false and Left filling any gaps.
    /// </summary>
    public class MessageDialogFlagOptions
    {
        /// <summary>
        /// The factory overloads pass UIControlHorizontalAlignment.Left directly rather than
        /// reading this constant.
        /// </summary>
        public const UIControlHorizontalAlignment DefaultAlignment = UIControlHorizontalAlignment.Left;

        public static MessageDialogFlagOptions DontShowAgain()
        {
            return DontShowAgain(false);
        }

        public static MessageDialogFlagOptions DontShowAgain(bool defaultValue)
        {
            return DontShowAgain(defaultValue, UIControlHorizontalAlignment.Left);
        }

        public static MessageDialogFlagOptions DontShowAgain(UIControlHorizontalAlignment alignment)
        {
            return DontShowAgain(false, alignment);
        }

        public static MessageDialogFlagOptions DontShowAgain(
            bool defaultValue,
            UIControlHorizontalAlignment alignment)
        {
            return new MessageDialogFlagOptions("Don't show again", defaultValue, alignment);
        }

        public static MessageDialogFlagOptions DontAskAgain()
        {
            return DontAskAgain(false);
        }

        public static MessageDialogFlagOptions DontAskAgain(bool defaultValue)
        {
            return DontAskAgain(defaultValue, UIControlHorizontalAlignment.Left);
        }

        public static MessageDialogFlagOptions DontAskAgain(UIControlHorizontalAlignment alignment)
        {
            return DontAskAgain(false, alignment);
        }

        public static MessageDialogFlagOptions DontAskAgain(
            bool defaultValue,
            UIControlHorizontalAlignment alignment)
        {
            return new MessageDialogFlagOptions("Don't ask me again", defaultValue, alignment);
        }

        public string Caption { get; set; }

        public bool DefaultValue { get; set; }

        public UIControlHorizontalAlignment Alignment { get; set; }

        /// <summary>
        /// Leaves Caption null, DefaultValue false and Alignment at its enum default.
        /// </summary>
        public MessageDialogFlagOptions()
        {
        }

        public MessageDialogFlagOptions(
            string caption,
            bool defaultValue,
            UIControlHorizontalAlignment alignment = UIControlHorizontalAlignment.Left)
        {
            this.Caption = caption;
            this.DefaultValue = defaultValue;
            this.Alignment = alignment;
        }

        /// <summary>
        /// Shorthand for the three-argument constructor with DefaultValue false.
        /// </summary>
        public MessageDialogFlagOptions(
            string caption,
            UIControlHorizontalAlignment alignment = UIControlHorizontalAlignment.Left)
            : this(caption, false, alignment)
        {
        }
    }
}
