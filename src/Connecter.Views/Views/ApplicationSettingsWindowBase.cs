/*
 * Base class for the settings window, built on ChromelessWindow. It declares two dependency
 * properties, the window mode (default Normal) and an error message (default empty string), that
 * derived windows and their XAML can bind to. The constructor wires the Close command to close the
 * window, lets a left-button press drag the window, and picks a 720×540 size when ThrowShadow is
 * false. The non-Aero initialization override uses 740×560 instead and then defers to the base
 * behaviour.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    public class ApplicationSettingsWindowBase : ChromelessWindow
    {
        public static readonly DependencyProperty SettingsWindowStateProperty = DependencyProperty.Register(
            "SettingsWindowState",
            typeof(SettingsWindowMode),
            typeof(ApplicationSettingsWindowBase),
            new PropertyMetadata(SettingsWindowMode.Normal));

        public SettingsWindowMode SettingsWindowState
        {
            get { return (SettingsWindowMode)this.GetValue(SettingsWindowStateProperty); }
            set { this.SetValue(SettingsWindowStateProperty, value); }
        }

        public static readonly DependencyProperty SettingsWindowErrorMessageProperty = DependencyProperty.Register(
            "SettingsWindowErrorMessage",
            typeof(String),
            typeof(ApplicationSettingsWindowBase),
            new PropertyMetadata(string.Empty));

        public String SettingsWindowErrorMessage
        {
            get { return (String)this.GetValue(SettingsWindowErrorMessageProperty); }
            set { this.SetValue(SettingsWindowErrorMessageProperty, value); }
        }

        public ApplicationSettingsWindowBase()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecute));
            this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            if (!ThrowShadow)
            {
                this.Width = 720;
                this.Height = 540;
            }
        }

        protected override void NonAeroInitialization()
        {
            // Both values are 20 larger than the 720×540 chosen in the constructor.
            this.Width = 740;
            this.Height = 560;

            // The base implementation runs after the size is set, so it sees the larger values.
            base.NonAeroInitialization();
        }

        private void CloseCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held, which is true inside this handler, so any
            // left press that reaches the window starts a drag.
            this.DragMove();
        }
    }
}
