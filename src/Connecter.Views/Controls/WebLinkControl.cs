/*
 * Shows a text value that, when it is a valid HTTP URL, can be opened by Ctrl+clicking it. Each
 * change to Value recomputes IsValidWebLink. While the pointer is over the control, it listens to
 * the main window's key preview events so that CanOpenWebLink follows the Ctrl key, and it adds a
 * hint to the tooltip. Leaving the control removes the listeners, restores the tooltip and clears
 * CanOpenWebLink, which the left click checks before it opens the link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Controls
{
    internal class WebLinkControl : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(WebLinkControl), new PropertyMetadata(null, OnValueChanged));
        public static readonly DependencyProperty IsValidWebLinkProperty = DependencyProperty.Register(nameof(IsValidWebLink), typeof(bool), typeof(WebLinkControl), new PropertyMetadata(false));
        public static readonly DependencyProperty CanOpenWebLinkProperty = DependencyProperty.Register(nameof(CanOpenWebLink), typeof(bool), typeof(WebLinkControl), new PropertyMetadata(false));

        public string Value
        {
            get => (string) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WebLinkControl) d).OnValueChanged(e.NewValue as string);
        }

        private void OnValueChanged(string newValue)
        {
            // Empty or null text counts as no link before the URL check runs. Any change the
            // validator makes through ref stays in the local copy, so Value keeps the text that
            // was set.
            IsValidWebLink = StringUtil.IsNotNullOrEmpty(newValue) && UrlValidator.IsValidHttpUrl(ref newValue);
        }

        public bool IsValidWebLink
        {
            get => (bool) GetValue(IsValidWebLinkProperty);
            set => SetValue(IsValidWebLinkProperty, value);
        }

        public bool CanOpenWebLink
        {
            get => (bool) GetValue(CanOpenWebLinkProperty);
            set => SetValue(CanOpenWebLinkProperty, value);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Exceptions from these steps are caught and ignored, so a failure stops the remaining
            // steps without leaving the mouse handler.
            try
            {
                HookToEvents();
                SetTooltip();
                // Checked at once so that a Ctrl key already held when the pointer enters enables
                // opening without another key press.
                RefreshCanOpenWebLink();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            try
            {
                UnhookFromEvents();
                ResetTooltip();

                // Cleared here because key events are no longer watched once the handlers are
                // removed.
                CanOpenWebLink = false;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (CanOpenWebLink)
            {
                WindowsUtils.TryOpenUrl(Value);
            }
        }

        private void RefreshCanOpenWebLink()
        {
            // Only Ctrl on its own counts, because the check is an equality: Ctrl together with
            // Shift or Alt gives a different Modifiers value and disables opening.
            CanOpenWebLink = IsValidWebLink && (Keyboard.Modifiers == ModifierKeys.Control);
        }

        private void SetTooltip()
        {
            if (IsValidWebLink)
            {
                // A tooltip that is neither null nor a string, such as a visual element, is left
                // unchanged.
                if (ToolTip == null)
                {
                    ToolTip = "CTRL + click to open the link";
                }
                else if (ToolTip is string)
                {
                    // The text without the hint is saved so that ResetTooltip can put it back on
                    // mouse leave.
                    mTooltipWithoutFollowLink = (string) ToolTip;
                    ToolTip = $"{ToolTip}{Environment.NewLine}{Environment.NewLine}CTRL + click to open the link";
                }
            }
        }

        private void ResetTooltip()
        {
            // Applies only to string tooltips, which includes the hint that was set over a null
            // tooltip.
            if (IsValidWebLink && (ToolTip is string))
            {
                ToolTip = mTooltipWithoutFollowLink;
            }
        }

        private Window mWindow;
        private string mTooltipWithoutFollowLink;

        private void HookToEvents()
        {
            // The window is remembered so that UnhookFromEvents detaches from the same instance
            // even if MainWindow changes in the meantime.
            mWindow = Application.Current.MainWindow;
            if (mWindow != null)
            {
                mWindow.PreviewKeyDown += OnMainWindowPreviewKeyDownEventHandler;
                mWindow.PreviewKeyUp += OnMainWindowPreviewKeyUpEventHandler;
            }
        }

        private void UnhookFromEvents()
        {
            if (mWindow != null)
            {
                mWindow.PreviewKeyDown -= OnMainWindowPreviewKeyDownEventHandler;
                mWindow.PreviewKeyUp -= OnMainWindowPreviewKeyUpEventHandler;
                // Cleared so that a later leave without a new enter does not detach again.
                mWindow = null;
            }
        }

        private void OnMainWindowPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Each key press re-reads the modifier state, so pressing Ctrl while hovering enables
            // opening.
            RefreshCanOpenWebLink();
        }

        private void OnMainWindowPreviewKeyUpEventHandler(object sender, KeyEventArgs e)
        {
            // Any key release disables opening, including the release of another key while Ctrl is
            // still held.
            CanOpenWebLink = false;
        }
    }
}
