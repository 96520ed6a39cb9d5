/*
 * Options and result types for a text-entry dialog. The result can only be built through Canceled
 * or WithText, so a cancel always carries empty text and an OK carries whatever text was given.
 * The options factories preset the initial text and a selection range, and the file-name variant
 * also attaches a name validator.
 */
using System;

namespace Connecter.Services
{
    public class TextInputDialogResult
    {
        public static TextInputDialogResult Canceled()
        {
            return new TextInputDialogResult(DialogUserChoice.Cancel, String.Empty);
        }

        public static TextInputDialogResult WithText(string text)
        {
            return new TextInputDialogResult(DialogUserChoice.OK, text);
        }

        public string Text { get; private set; }

        public DialogUserChoice UserChoice { get; private set; }

        private TextInputDialogResult(DialogUserChoice userChoice, string text)
        {
            Text = text;
            UserChoice = userChoice;
        }
    }

    public class TextInputDialogOptions
    {
        public static TextInputDialogOptions WithInlineFormatting()
        {
            return new TextInputDialogOptions() { Mode = TextInputMode.WithInlineFormatting };
        }

        /// <summary>
        /// Selects the whole initial text; for example, "report" gives a range starting at 0 with
        /// 6. A null text throws NullReferenceException when Length is read.
        /// </summary>
        public static TextInputDialogOptions WithFullySelectedText(string title, string text)
        {
            return new TextInputDialogOptions(title)
            {
                InitialText = text,
                TextSelection = new TextSelectionRange(0, text.Length)
            };
        }

        /// <summary>
        /// Converts the string with ToFileName and defers to the FileName overload.
        /// </summary>
        public static TextInputDialogOptions WithFullySelectedFileName(string title, string fileName)
        {
            return WithFullySelectedFileName(title, fileName.ToFileName());
        }

        /// <summary>
        /// Selects only the part before the extension. If NameWithoutExtension of "notes.txt" is
        /// "notes", the range is (0, 5) and ".txt" stays unselected.
        /// </summary>
        public static TextInputDialogOptions WithFullySelectedFileName(string title, Connecter.IO.FileName fileName)
        {
            return new TextInputDialogOptions(title)
            {
                InitialText = fileName.Value,
                TextSelection =
                    new TextSelectionRange(0, fileName.NameWithoutExtension.Length),
                InputValidator = FileSystemItemNameTextValidator.Instance
            };
        }

        public string Caption { get; set; }

        public TextInputMode Mode { get; set; }

        public string OKButtonCaption { get; set; }

        public string CancelButtonCaption { get; set; }

        public string InitialText { get; set; }

        public TextSelectionRange TextSelection { get; set; }

        public ITextValidator InputValidator { get; set; }

        /// <summary>
        /// InitialText starts empty rather than null. Caption, both button captions, TextSelection
        /// and InputValidator stay unset.
        /// </summary>
        public TextInputDialogOptions()
        {
            InitialText = string.Empty;
            Mode = TextInputMode.Normal;
        }

        public TextInputDialogOptions(string caption)
            : this()
        {
            Caption = caption;
        }
    }
}
