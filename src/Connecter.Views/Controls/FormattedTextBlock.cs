using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Connecter.Controls
{
    /// <summary>
    /// Text block showing parsed, formatted text. The mouse selects text in it
    /// (<see cref="SelectedTextRange"/>, reported by <see cref="SelectedTextRangeChanged"/>), and a
    /// click on a link opens the link's address after raising <see cref="OpeningLink"/>.
    /// </summary>
    class FormattedTextBlock : TextBlock
    {
        private TextPointer mSelectionStart;

        public event EventHandler OpeningLink;

        public event TextSelectedEventHandler SelectedTextRangeChanged;

        public FormattedTextBlock()
        {
            AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(OnHyperlinkClickEventHandler));
        }

        /// <summary>
        /// The text selected with the mouse; null when nothing is selected.
        /// </summary>
        public TextRange SelectedTextRange { get; private set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            mSelectionStart = GetPositionFromPoint(e.GetPosition(this), true);
            SetSelectedTextRange(null);
            if (mSelectionStart != null)
            {
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!IsMouseCaptured || mSelectionStart == null)
            {
                return;
            }

            var current = GetPositionFromPoint(e.GetPosition(this), true);
            if (current != null)
            {
                SetSelectedTextRange(new TextRange(mSelectionStart, current));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            mSelectionStart = null;
        }

        private void SetSelectedTextRange(TextRange range)
        {
            SelectedTextRange = range;
            SelectedTextRangeChanged?.Invoke(this, new TextSelectedEventArgs(range));
        }

        private void OnHyperlinkClickEventHandler(object sender, RoutedEventArgs e)
        {
            var link = e.OriginalSource as Hyperlink;
            if (link == null || link.NavigateUri == null)
            {
                return;
            }

            OpeningLink?.Invoke(this, EventArgs.Empty);
            Process.Start(new ProcessStartInfo(link.NavigateUri.ToString()) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
