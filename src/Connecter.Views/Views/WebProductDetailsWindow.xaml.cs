using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// A store product's details window over its own WebProductDetailsViewModel (a new one per
    /// window; its window lifetime service is this window, whose closing disposes the tabs): the
    /// gallery, description and files tabs. Opened by WebProductDetailsPresenter.
    /// </summary>
    public partial class WebProductDetailsWindow : WindowBase
    {
        public WebProductDetailsWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
