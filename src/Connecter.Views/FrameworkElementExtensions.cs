/*
 * Extension helpers for WPF elements that walk the parent chain, measure an element's bounds
 * against another element, run a callback when a bound property changes, copy font settings into
 * FontData, and route mouse and keyboard input to an element's DataContext. Each input method
 * builds its event lazily and passes it to TryDispatchToInputEventProcessor, which prefers an
 * IInputEventProcessor on the DataContext and otherwise falls back to a narrower handler interface
 * through OnDataContext. The returned bool reports whether the DataContext took the input.
 */
using Connecter.Input;
using Connecter.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter
{
    internal static class FrameworkElementExtensions
    {
        /// <summary>
        /// Lazily yields ancestors, nearest first, without including obj itself. Ancestors that are
        /// not T are skipped, but the walk still passes through them, and it ends only when an
        /// element has neither a logical nor a visual parent.
        /// </summary>
        public static IEnumerable<T> Ancestors<T>(this DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(obj);
            if (parent is null)
            {
                // The visual parent is used only when the logical parent is null, so elements
                // outside the logical tree, such as parts created from a template, still reach
                // their ancestors.
                parent = VisualTreeHelper.GetParent(obj);
            }
            T parentOfT = parent as T;
            if (!(parentOfT is null))
            {
                yield return parentOfT;
            }
            if (!(parent is null))
            {
                obj = parent;
                // Each level nests one more iterator, so the cost of enumerating grows with tree
                // depth.
                foreach (T ancestor in obj.Ancestors<T>())
                {
                    yield return ancestor;
                }
            }
        }
        /// <summary>
        /// Because Ancestors is lazy, the walk stops at the first T found. The result is null when
        /// no ancestor is a T.
        /// </summary>
        public static T? FindParent<T>(this DependencyObject obj) where T : DependencyObject => obj.Ancestors<T>().FirstOrDefault();
        /// <summary>
        /// obj itself is never returned, even when it is a Window, because Ancestors starts at its
        /// parent.
        /// </summary>
        public static Window? FindParentWindow(this DependencyObject obj) => obj.FindParent<Window>();
        /// <summary>
        /// The top-left corner is mapped into relativeTo's coordinates, and the size is item's
        /// ActualWidth and ActualHeight unchanged. For example, an item whose corner maps to (10,
        /// 20) and that is 100 by 30 gives Rect(10, 20, 100, 30).
        /// </summary>
        public static Rect CalculateBounds(this FrameworkElement item, UIElement relativeTo)
        {
            Point position = item.TranslatePoint(new Point(0.0, 0.0), relativeTo);
            return new Rect(position.X, position.Y, item.ActualWidth, item.ActualHeight);
        }
        /// <summary>
        /// Watches a property of obj itself by using obj as both the binding target and the binding
        /// source.
        /// </summary>
        public static void RegisterForNotification(this DependencyObject obj, string propertyName, PropertyChangedCallback callback) =>
            RegisterForNotification(obj, propertyName, obj, callback);
        /// <summary>
        /// Binds the named property of source to a new attached property on obj, so callback runs
        /// whenever the bound value changes. Each call registers a property with a unique name built
        /// from propertyName, with obj's type as owner, since WPF rejects a second registration of
        /// the same name for the same owner type.
        /// </summary>
        public static void RegisterForNotification(this DependencyObject obj, string propertyName, object source, PropertyChangedCallback callback)
        {
            // propertyName is used as a binding path, so it is resolved against source, not
            // against obj.
            Binding binding = new Binding(propertyName) { Source = source };
            // The property is typed as object so that a property of any type can be bound. The
            // callback may also run once when the binding is set, if the source value differs from
            // the default null.
            DependencyProperty property = DependencyProperty.RegisterAttached("ListenAttached" + propertyName + Guid.NewGuid().ToString("N"), typeof(object), obj.GetType(), new PropertyMetadata(callback));
            BindingOperations.SetBinding(obj, property, binding);
        }
        /// <summary>
        /// There are two overloads because Control and TextBlock each declare these font and brush
        /// properties separately, without a shared base type.
        /// </summary>
        public static FontData GetFontData(this System.Windows.Controls.Control element)
        {
            return new FontData
            {
                Family = element.FontFamily,
                Size = element.FontSize,
                Foreground = element.Foreground,
                Weight = element.FontWeight,
                Style = element.FontStyle,
                Background = element.Background
            };
        }
        public static FontData GetFontData(this System.Windows.Controls.TextBlock element)
        {
            return new FontData
            {
                Family = element.FontFamily,
                Size = element.FontSize,
                Foreground = element.Foreground,
                Weight = element.FontWeight,
                Style = element.FontStyle,
                Background = element.Background
            };
        }
        /// <summary>
        /// The position is taken relative to element, and ClickCount is carried along so that
        /// handlers can tell single clicks from double clicks. Each branch builds its own event,
        /// and only when a handler exists for it.
        /// </summary>
        public static bool TryDispatchMouseLeftButtonDown(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseDown(MouseButton.Left, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonDownInputHandler>((handler) => handler.MouseButtonDown(MouseButtonInputEvent.MouseDown(MouseButton.Left, e.GetPosition(element), e.ClickCount))));
        public static bool TryDispatchMouseLeftButtonUp(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseUp(MouseButton.Left, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonUpInputHandler>((handler) => handler.MouseButtonUp(MouseButtonInputEvent.MouseUp(MouseButton.Left, e.GetPosition(element), e.ClickCount))));
        public static bool TryDispatchMouseRightButtonDown(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseDown(MouseButton.Right, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonDownInputHandler>((handler) => handler.MouseButtonDown(MouseButtonInputEvent.MouseDown(MouseButton.Right, e.GetPosition(element), e.ClickCount))));
        /// <summary>
        /// Move events carry only the X and Y coordinates relative to element, with no button
        /// state.
        /// </summary>
        public static bool TryDispatchMouseMove(this FrameworkElement element, MouseEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => { Point position = e.GetPosition(element); return MouseMoveInputEvent.Create(position.X, position.Y); },
            () => element.OnDataContext<IMouseMoveInputHandler>((handler) => { Point position = e.GetPosition(element); return handler.MouseMove(MouseMoveInputEvent.Create(position.X, position.Y)); }));
        public static bool TryDispatchMouseRightButtonUp(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseUp(MouseButton.Right, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonUpInputHandler>((handler) => handler.MouseButtonUp(MouseButtonInputEvent.MouseUp(MouseButton.Right, e.GetPosition(element), e.ClickCount))));
        public static bool TryDispatchMouseMiddleButtonDown(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseDown(MouseButton.Middle, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonDownInputHandler>((handler) => handler.MouseButtonDown(MouseButtonInputEvent.MouseDown(MouseButton.Middle, e.GetPosition(element), e.ClickCount))));
        public static bool TryDispatchMouseMiddleButtonUp(this FrameworkElement element, MouseButtonEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseButtonInputEvent.MouseUp(MouseButton.Middle, e.GetPosition(element), e.ClickCount),
            () => element.OnDataContext<IMouseButtonUpInputHandler>((handler) => handler.MouseButtonUp(MouseButtonInputEvent.MouseUp(MouseButton.Middle, e.GetPosition(element), e.ClickCount))));
        /// <summary>
        /// Wheel events carry only the wheel delta and no pointer position.
        /// </summary>
        public static bool TryDispatchMouseWheel(this FrameworkElement element, MouseWheelEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => MouseWheelInputEvent.Create(e.Delta),
            () => element.OnDataContext<IMouseWheelInputHandler>((handler) => handler.MouseWheel(MouseWheelInputEvent.Create(e.Delta))));
        /// <summary>
        /// Key events are built from the whole KeyEventArgs. The Up form below works the same way.
        /// </summary>
        public static bool TryDispatchKeyDown(this FrameworkElement element, KeyEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => KeyInputEvent.KeyDown(e), () => element.OnDataContext<IKeyDownInputHandler>((handler) => handler.KeyDown(KeyInputEvent.KeyDown(e))));
        public static bool TryDispatchKeyUp(this FrameworkElement element, KeyEventArgs e) => element
            .TryDispatchToInputEventProcessor(() => KeyInputEvent.KeyUp(e), () => element.OnDataContext<IKeyUpInputHandler>((handler) => handler.KeyUp(KeyInputEvent.KeyUp(e))));
        /// <summary>
        /// Returns false when DataContext is null or not a T. Otherwise it returns whatever the
        /// handler returns.
        /// </summary>
        public static bool OnDataContext<T>(this FrameworkElement element, Func<T, bool> onDataContext) => element.DataContext is T context && onDataContext(context);
        /// <summary>
        /// An IInputEventProcessor DataContext always takes precedence. If it returns false, the
        /// fallback is not tried.
        /// </summary>
        public static bool TryDispatchToInputEventProcessor(this FrameworkElement element, Func<InputEvent> createEvent, Func<bool>? onNotInputEventProcessor = null)
        {
            if (element.DataContext is IInputEventProcessor onInputEventProcessor)
            {
                return onInputEventProcessor.ProcessInputEvent(createEvent());
            }
            else
            {
                // With no fallback given, input to a DataContext that is not a processor is
                // reported as not handled.
                return !(onNotInputEventProcessor is null) && onNotInputEventProcessor();
            }
        }
    }
}
