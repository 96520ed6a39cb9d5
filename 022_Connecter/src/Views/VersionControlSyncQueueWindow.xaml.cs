using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    public partial class VersionControlSyncQueueWindow : WindowBase
    {
        public VersionControlSyncQueueWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove only works while the left button is down, so it must run inside this
            // handler.
            DragMove();
        }
    }
}
