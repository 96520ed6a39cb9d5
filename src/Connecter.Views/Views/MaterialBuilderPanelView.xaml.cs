/*
 * Code-behind for the material builder panel. On load it gives the view model a fixed square
 * viewport size, and it turns elements into drop targets when they load. Its hide button clears a
 * flag on the shared UI state. Mouse and keyboard events from the interactive viewport border are
 * forwarded to whichever IInputEventProcessor is that border's data context, and each event is
 * marked handled.
 */
using Connecter.Input;
using Connecter.Interactivity;
using Connecter.ViewModels.MaterialBuilder;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Connecter.Views
{
    public partial class MaterialBuilderPanelView : UserControl
    {
        /// <summary>
        /// Used for both width and height, so the view model is always initialized with a 600 by
        /// 600 viewport.
        /// </summary>
        private const int ViewportSide = 600;

        public MaterialBuilderPanelView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        /// <summary>
        /// If DataContext is not an IMaterialBuilderViewModel when Loaded fires, nothing is
        /// initialized and no error is raised.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as IMaterialBuilderViewModel;

            vm?.Initialize(ViewportSide, ViewportSide);
        }

        /// <summary>
        /// The viewport and every texture slot row become drop targets for their view models: an
        /// image from the gallery dropped on a slot becomes its map (MaterialBuilderTextureSlotViewModel),
        /// a folder, material, model or environment map dropped on the viewport is loaded
        /// (MaterialBuilderInteractiveViewportViewModel).
        /// </summary>
        private void OnDropTargetLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var behaviors = Interaction.GetBehaviors(element);
            // Loaded can fire more than once for the same element, for example when it is re-added
            // to the visual tree, so an existing DragDropBehavior is kept and no second one is
            // attached.
            if (behaviors.OfType<DragDropBehavior>().Any())
                return;

            behaviors.Add(new DragDropBehavior { DropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(element) });
        }

        private void OnHideButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            // The panel does not collapse itself; it only clears this flag on the singleton
            // UIState.
            UIState.Instance.ShowMaterialBuilder = false;
        }

        private void OnViewModel(object sender, Action<IInputEventProcessor> action)
        {
            // The data context is read from the sender and not from this control, so each handler
            // reaches the processor bound to the element that raised the event.
            var c = (FrameworkElement)sender;
            var vm = c.DataContext as IInputEventProcessor;

            //vm ViewModel должен быть производным от IInputEventProcessor
            if (vm != null)
                action(vm);
        }

        /*мышь*/
        private void OnInteractiveViewportBorderMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before forwarding, so it stops routing even when the
            // data context is not an input processor and the event is dropped.
            e.Handled = true;

            //отправляю данные о событии в ViewModel
            OnViewModel(sender, vm => 
            {
                // The position is relative to the element that raised the event, so its top-left
                // corner is (0,0) wherever the panel sits.
                var pp = e.GetPosition((IInputElement)sender);

                // ClickCount is passed on, so the view model can tell a double click (count 2)
                // from a single click.
                vm.ProcessInputEvent(MouseButtonInputEvent.MouseDown(e.ChangedButton, pp, e.ClickCount));
            });
        }
        private void OnInteractiveViewportBorderMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                var pp = e.GetPosition((IInputElement)sender);

                vm.ProcessInputEvent(MouseButtonInputEvent.MouseUp(e.ChangedButton, pp, e.ClickCount));
            });
        }
        private void OnInteractiveViewportBorderMouseMouseEventHandler(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                var pp = e.GetPosition((IInputElement)sender);

                // Mouse moves carry only the coordinates; no button state is included.
                vm.ProcessInputEvent(MouseMoveInputEvent.Create(pp.X, pp.Y));
            });
        }
        private void OnInteractiveViewportBorderMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                // The wheel delta is forwarded unchanged; in WPF one standard notch is 120,
                // positive when the wheel is rolled away from the user.
                vm.ProcessInputEvent(MouseWheelInputEvent.Create(e.Delta));
            });
        }

        /*клавиатура*/
        private void OnInteractiveViewportBorderKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Marking key events handled keeps them from bubbling to parent elements, so keys
            // pressed over the viewport reach only the view model.
            e.Handled = true;

            OnViewModel(sender, vm =>
            {
                // The whole KeyEventArgs is given to KeyInputEvent.KeyDown, which builds the event
                // from it.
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
