/*
 * Carries a RectResingInfo describing one resize step, as a plain EventArgs or as a
 * RoutedEventArgs, so handlers reach it through IResizeEventArgs either way. ResizingInfo stays
 * null until it is assigned.
 */
using sybelio;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Controls
{
    public class ResizeEventArgs : EventArgs, IResizeEventArgs
    {
        public RectResingInfo ResizingInfo { get; set; }

        public ResizeEventArgs()
            : base()
        {
        }
    }

    public class ResizeRoutedEventArgs : RoutedEventArgs, IResizeEventArgs
    {
        public RectResingInfo ResizingInfo { get; set; }

        public ResizeRoutedEventArgs()
            : base()
        {
        }

        public ResizeRoutedEventArgs(RoutedEvent revent, object src)
            : base(revent, src)
        {
        }
    }
}
