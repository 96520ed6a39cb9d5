/*
 * Marks its text as a valid web link when UrlValidator accepts it as an HTTP URL, and opens it on
 * Ctrl+left click. While the pointer is over the control it listens to the main window's key
 * events to keep CanOpenWebLink in step with the Ctrl key, and it adds a hint to a string or empty
 * tooltip; leaving the control undoes both. CanOpenWebLink is the single gate checked on mouse
 * down.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls
{
    internal class WebLinkTextBox : TextBoxWithEditConfirmation
    {
        /// <summary>
        /// The window whose key events were hooked, kept so unhooking detaches from that same
        /// window even if the main window has changed.
        /// </summary>
        private Window mWindow;
        /// <summary>
        /// Tooltip text saved before the hint was appended and put back on mouse leave.
        /// </summary>
        private string mTooltipWithoutFollowLink;

        public static readonly DependencyProperty   IsValidWebLinkProperty = DependencyProperty.Register("IsValidWebLink", typeof(bool), typeof(WebLinkTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty   CanOpenWebLinkProperty = DependencyProperty.Register("CanOpenWebLink", typeof(bool), typeof(WebLinkTextBox), new PropertyMetadata(false));
 
        public bool                                 IsValidWebLink
        {
            get { return (bool) GetValue(IsValidWebLinkProperty); }
            set { SetValue(IsValidWebLinkProperty, value); }
        }

        public bool                                 CanOpenWebLink
        {
            get { return (bool) GetValue(CanOpenWebLinkProperty); }
            set { SetValue(CanOpenWebLinkProperty, value); }
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Text can be empty when user wants to delete the url
            IsValidWebLink = Text.IsNotNullOrEmpty() && UrlValidator.IsValidHttpUrl(Text);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Exceptions from hooking and tooltip updates are caught and ignored, so the mouse
            // event finishes normally.
            try
            {
                HookToEvents();
                SetTooltip();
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
                CanOpenWebLink = false;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (CanOpenWebLink)
                {
                    WindowsUtils.TryOpenUrl(Text);
                }
            }
        }

        private void RefreshCanOpenWebLink()
        {
            // Update our internal property to let triggers do the work for us
            CanOpenWebLink = IsValidWebLink && ModifierKeys.Control == Keyboard.Modifiers;
        }

        private void SetTooltip()
        {
            // Provide informations about how to access the link
            if (IsValidWebLink)
            {
                if (ToolTip == null)
                {
                    ToolTip = "CTRL + click to open the link";
                }
                else if (ToolTip is string)
                {
                    mTooltipWithoutFollowLink = (string)ToolTip;
                    // Example: tooltip "Homepage" becomes "Homepage", a blank line, then the hint.
                    // A non-string tooltip is left untouched.
                    ToolTip = string.Format("{0}{1}{1}{2}", ToolTip, Environment.NewLine, "CTRL + click to open the link");
                }
            }
        }

        private void ResetTooltip()
        {
            if (IsValidWebLink)
            {
                if (ToolTip is string)
                {
                    // Puts back the saved text; when the hint replaced a null tooltip and no
                    // string was ever saved, this restores null.
                    ToolTip = mTooltipWithoutFollowLink;
                }
            }
        }

        private void HookToEvents()
        {
            // Key events are taken from the main window, since this control only receives keys
            // while it has focus.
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
                mWindow = null;
            }
        }

        private void OnMainWindowPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            RefreshCanOpenWebLink();
        }

        private void OnMainWindowPreviewKeyUpEventHandler(object sender, KeyEventArgs e)
        {
            // Any key release clears the flag, not only Ctrl; the next key press recomputes it.
            CanOpenWebLink = false;
        }
    }
}
