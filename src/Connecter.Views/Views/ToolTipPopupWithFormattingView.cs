using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views {
    partial class ToolTipPopupWithFormattingView {
        /// <summary>
        /// Null by default. ToolTipPopupWithFormatting sets it once when it creates this view.
        /// </summary>
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ToolTipPopupWithFormattingView), new PropertyMetadata(null));

        public ToolTipPopupWithFormattingView() {
            InitializeComponent();
        }
    }
}
