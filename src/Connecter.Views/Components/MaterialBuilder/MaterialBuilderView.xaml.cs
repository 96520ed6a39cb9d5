/*
 * Converts WPF mouse and keyboard events on the interactive viewport border into input-event
 * objects and hands them to the viewport view model. Each handler marks the event handled and then
 * calls OnViewModel. OnViewModel finds the view model through the sender's DataContext and runs
 * the action only when that is an IInteractiveToolViewModel with a non-null
 * InteractiveViewportViewModel.
 */
namespace Connecter.Components.MaterialBuilder
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using ViewModels;
    using Input;

    /// <summary>
    /// Interaction logic for MaterialBuilderView.xaml
    /// </summary>
    public partial class MaterialBuilderView : UserControl
    {
        public MaterialBuilderView()
        {
            InitializeComponent();
        }

        private void OnViewModel(object sender, Action<IInputEventProcessor> action)
        {
            // The direct cast throws if the sender is not a FrameworkElement, so these handlers
            // belong only on framework elements.
            var fe = (FrameworkElement)sender;
            var vm = fe.DataContext as IInteractiveToolViewModel;

            if (vm != null)
            {
                if (vm.InteractiveViewportViewModel != null)
                {
                    action(vm.InteractiveViewportViewModel);
                }
            }
        }

        private void OnInteractiveViewportBorderMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before the view model lookup, so it stops routing even
            // when no view model receives it.
            e.Handled = true;
            OnViewModel(sender, vm =>
            {
                // The position is measured relative to the sender, so the view model gets
                // coordinates in the border's own space.
                var pos = e.GetPosition((IInputElement)sender);
                vm.ProcessInputEvent(MouseButtonInputEvent.MouseDown(e.ChangedButton, pos, e.ClickCount));
            });
        }

        private void OnInteractiveViewportBorderMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            OnViewModel(sender, vm =>
            {
                var pos = e.GetPosition((IInputElement)sender);
                vm.ProcessInputEvent(MouseButtonInputEvent.MouseUp(e.ChangedButton, pos, e.ClickCount));
            });
        }

        private void OnInteractiveViewportBorderMouseMouseEventHandler(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            OnViewModel(sender,  vm =>
            {
                var pos = e.GetPosition((IInputElement)sender);
                // Only X and Y are forwarded, with no button state or click count.
                vm.ProcessInputEvent(MouseMoveInputEvent.Create(pos.X, pos.Y));
            });
        }

        private void OnInteractiveViewportBorderMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                // The raw wheel delta is forwarded without a pointer position, and its sign gives
                // the scroll direction.
                vm.ProcessInputEvent(MouseWheelInputEvent.Create(e.Delta));
            });
        }

        private void OnInteractiveViewportBorderKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                // The whole KeyEventArgs is passed, so the key event is built from the WPF
                // arguments.
                vm.ProcessInputEvent(KeyInputEvent.KeyDown(e));
            });
        }

        private void OnInteractiveViewportBorderKeyUpEventHandler(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            OnViewModel(sender, vm =>
            {
                vm.ProcessInputEvent(KeyInputEvent.KeyUp(e));
            });
        }
    }
}
