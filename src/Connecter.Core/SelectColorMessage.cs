/*
 * Carries what a WPF colour selector needs when it opens: captions for the dialog and its
 * checkbox, the starting colours and subfolders flag, and callbacks for picking a colour, toggling
 * the checkbox and closing. All values are fixed at construction.
 */
using System;
using System.Windows.Media;

namespace Connecter
{
    public class SelectColorMessage
    {
        public string Caption { get; private set; }
        public string CheckBoxCaption { get; private set; }
        public Color DefaultColor { get; private set; }
        public Color? SelectedColor { get; private set; }
        public bool ApplyToSubfolders { get; private set; }
        public Action<Color, bool> OnColorSelected { get; private set; }
        /// <summary>
        /// Unlike OnColorSelected, this takes a nullable colour, so a checkbox change can be
        /// reported when no colour has been chosen.
        /// </summary>
        public Action<Color?, bool> OnApplyToSubfoldersChanged { get; private set; }
        public Action OnColorSelectorClosed { get; private set; }

        public SelectColorMessage(
            string caption,
            string checkBoxCaption,
            Color defaultColor,
            Color? selectedColor,
            bool applyToSubfolders,
            Action<Color, bool> onColorSeelcted,
            Action<Color?, bool> onApplyToSubfoldersChanged,
            Action onColorSelectorClosed = null)
        {
            Caption = caption;
            CheckBoxCaption = checkBoxCaption;
            DefaultColor = defaultColor;
            SelectedColor = selectedColor;
            ApplyToSubfolders = applyToSubfolders;
            OnColorSelected = onColorSeelcted;
            // Stays null when no close callback is passed, so the receiver must check it before
            // invoking.
            OnColorSelectorClosed = onColorSelectorClosed;
            OnApplyToSubfoldersChanged = onApplyToSubfoldersChanged;
        }
    }
}
