using System;

namespace Connecter.Services
{
    /// <summary>
    /// Default leaves the Escape key to the dialog's own handling.
    /// </summary>
    public enum EscapeButtonTarget
    {
        Default,
        YesButton,
        NoButton,
        CancelButton
    }

    public enum MessageDialogUserChoice
    {
        None,
        Yes,
        No,
        Cancel
    }

    public interface IButtonInfo
    {
        string Caption { get; }
        Action Action { get; }
        /// <summary>
        /// When false, the dialog stays open after Action runs.
        /// </summary>
        bool CloseOnButtonClick { get; }
    }

    public enum TextInputMode
    {
        Normal,
        Multiline,
        WithInlineFormatting,
        // The names the text input dialog and its callers use for the same modes.
        OneLine = Normal,
        SingleLine = Normal,
        MultiLine = Multiline,
        TextWithInlineFormatting = WithInlineFormatting
    }
}
