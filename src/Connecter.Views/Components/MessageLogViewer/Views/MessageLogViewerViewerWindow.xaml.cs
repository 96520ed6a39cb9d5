/*
 * Keeps the log passed to the constructor until the window loads. It then hands the log to the
 * DataContext, if that is an IInitializableViewModel of IReadOnlyMessageLog, and drops its own
 * reference. A left-button press anywhere on the window drags it.
 */
using Connecter.ViewModels;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Components.MessageLogViewer.Views
{
    public partial class MessageLogViewerViewerWindow
    {
        private IReadOnlyMessageLog mLog;

        public MessageLogViewerViewerWindow(IReadOnlyMessageLog log)
        {
            mLog = log;

            InitializeComponent();
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            var viewModel = DataContext as IInitializableViewModel<IReadOnlyMessageLog>;
            viewModel?.Initialize(mLog);
            mLog = null;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
