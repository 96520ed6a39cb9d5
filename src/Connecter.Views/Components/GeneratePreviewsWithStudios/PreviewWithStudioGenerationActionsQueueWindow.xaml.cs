using System.Windows;
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The queue of previews-with-studios generation actions, over
    /// PreviewWithStudioGenerationActionsQueueViewModel.
    /// </summary>
    public partial class PreviewWithStudioGenerationActionsQueueWindow : WindowBase
    {
        public PreviewWithStudioGenerationActionsQueueWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove only works while the left button is down.
            DragMove();
        }

        private void OnCloseButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
