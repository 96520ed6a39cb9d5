using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The colour selector a <see cref="SelectColorMessage"/> asks for: the picker shows the
    /// selected colour (the default colour when none is chosen) and the check box the
    /// apply-to-children flag. Each colour change and each check box change is reported at once
    /// through the message's callbacks; closing reports the close when the message asks for it.
    /// </summary>
    public partial class SelectColorWindow : ChromelessWindow
    {
        private readonly SelectColorMessage mMessage;

        /// <summary>
        /// Null until a colour is picked here when the message brings none.
        /// </summary>
        private Color? mSelectedColor;

        public SelectColorWindow(SelectColorMessage message)
        {
            mMessage = message;
            mSelectedColor = message.SelectedColor;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => Close()));

            InitializeComponent();

            Title = message.Caption;
            captionTextBlock.Text = message.Caption;
            colorPicker.SelectedColor = message.SelectedColor ?? message.DefaultColor;
            applyToChildrenCheckBox.Content = message.CheckBoxCaption;
            applyToChildrenCheckBox.IsChecked = message.ApplyToSubfolders;

            // Hooked after the initial values, so showing them reports nothing.
            colorPicker.SelectedColorChanged += OnColorPickerSelectedColorChangedHandler;
            applyToChildrenCheckBox.Checked += OnApplyToChildrenCheckBoxChangedHandler;
            applyToChildrenCheckBox.Unchecked += OnApplyToChildrenCheckBoxChangedHandler;
        }

        private bool ApplyToChildren => applyToChildrenCheckBox.IsChecked == true;

        private void OnColorPickerSelectedColorChangedHandler(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (!e.NewValue.HasValue)
                return;

            mSelectedColor = e.NewValue;
            mMessage.OnColorSelected(e.NewValue.Value, ApplyToChildren);
        }

        private void OnApplyToChildrenCheckBoxChangedHandler(object sender, RoutedEventArgs e)
        {
            mMessage.OnApplyToSubfoldersChanged(mSelectedColor, ApplyToChildren);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            mMessage.OnColorSelectorClosed?.Invoke();
        }

        void OnWindowHeaderGridOnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
