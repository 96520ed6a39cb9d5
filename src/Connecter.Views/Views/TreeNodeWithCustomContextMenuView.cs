/*
 * Opens the Popup set in CustomContextMenu when the right mouse button is released over this
 * content control. Assigning a popup makes this control its PlacementTarget, so the popup is
 * positioned relative to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Views
{
    public class TreeNodeWithCustomContextMenuView : ContentControl
    {
        public static readonly DependencyProperty CustomContextMenuProperty =
            DependencyProperty.Register("CustomContextMenu", typeof(Popup), typeof(TreeNodeWithCustomContextMenuView), new PropertyMetadata(null, OnCustomContextMenuChangedEventHandler));

        #region event handler

        private static void OnCustomContextMenuChangedEventHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Binding target to source works only if we set the target because we're not in a binding context
                var cMenu = (TreeNodeWithCustomContextMenuView) d;
                var contextMenu = e.NewValue as Popup;

                // Setting null skips this step, and a replaced popup keeps this control as its
                // PlacementTarget.
                if (contextMenu != null)
                    contextMenu.PlacementTarget = cMenu;
            }
        }

        #endregion 

        #region public members

        ///<summary>Get or set the custom context menu.</summary> 
        public Popup CustomContextMenu
        {
            get { return (Popup) GetValue(CustomContextMenuProperty); }
            set { SetValue(CustomContextMenuProperty, value); }
        }

        #endregion

        #region base class override

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            // Base handling runs first and e.Handled is not set, so the event continues to route
            // after the popup opens.
            var popup = CustomContextMenu;

            // Show popup
            if (popup != null)
                popup.IsOpen = true;
        }

        #endregion
    }
}
