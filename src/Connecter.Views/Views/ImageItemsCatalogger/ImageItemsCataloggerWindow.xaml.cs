/*
 * Code-behind for a draggable catalogue window that takes keyboard focus once loaded. A left mouse
 * press that reaches the window starts a drag.
 */
using System.Windows;
using System.Windows.Input;

using Connecter.Controls;

namespace Connecter.Views.ImageItemsCatalogger
{
    #region [ImageItemsCataloggerWindow Class]
    /// <summary>
    /// Interaction logic for ImageItemsCataloggerWindow.xaml
    /// </summary>
    public partial class ImageItemsCataloggerWindow : WindowBase
    {
        #region [Construction]
        
        public ImageItemsCataloggerWindow()
        {
            InitializeComponent();
        }

        #endregion
        #region [Event handlers]

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            Focus();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // DragMove only works while the left button is held down, which is true inside this
            // handler.
            DragMove();
        }

        #endregion
    }
    #endregion
}
