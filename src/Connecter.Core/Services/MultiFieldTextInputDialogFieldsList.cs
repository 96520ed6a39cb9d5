/*
 * Holds a fixed set of six reusable text fields for a multi-field input dialog. Callers set
 * caption, text, visibility and password masking directly on the shared field objects.
 * ResetAllFields returns every field to blank, visible-false and unmasked.
 */
using System.Collections.Generic;

namespace Connecter.Services
{
    public interface ITextField
    {
        string Caption { get; set; }
        string Text { get; set; }
        bool IsVisible { get; set; }
        bool IsPasswordField { get; set; }
    }

    public class MultiFieldTextInputDialogFieldsList
    {
        private readonly List<ITextField> mFields;

        /// <summary>
        /// The read-only view keeps the count at six, but each ITextField inside it can still be
        /// changed.
        /// </summary>
        public IReadOnlyList<ITextField> Fields
        {
            get { return mFields; }
        }

        public MultiFieldTextInputDialogFieldsList()
        {
            // All six fields start hidden, with a null Caption and Text; after a reset these
            // become empty strings instead.
            mFields = new List<ITextField>();
            mFields.Add(new TextField { IsVisible = false });
            mFields.Add(new TextField { IsVisible = false });
            mFields.Add(new TextField { IsVisible = false });
            mFields.Add(new TextField { IsVisible = false });
            mFields.Add(new TextField { IsVisible = false });
            mFields.Add(new TextField { IsVisible = false });
        }

        /// <summary>
        /// Changes the existing objects rather than replacing them, so any field references a
        /// caller already holds stay valid.
        /// </summary>
        public void ResetAllFields()
        {
            foreach (var field in mFields)
            {
                field.Caption = string.Empty;
                field.Text = string.Empty;
                field.IsPasswordField = false;
                field.IsVisible = false;
            }
        }

        /// <summary>
        /// Private, so only this list creates fields; outside code sees them only as ITextField.
        /// </summary>
        private class TextField : ITextField
        {
            public string Caption { get; set; }
            public string Text { get; set; }
            public bool IsVisible { get; set; }

            public bool IsPasswordField { get; set; }
        }
    }
}
