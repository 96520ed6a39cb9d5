/*
 * Carries drag data in two forms, a plain EventArgs and a RoutedEventArgs. Both expose the same
 * Position and horizontal and vertical change values through IDragEventArgs, so handlers can read
 * either alike.
 */
using sybelio;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Controls
{
    public class DragEventArgs : EventArgs, IDragEventArgs
    {
        public Point Position { get; set; }

        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }

        public DragEventArgs()
            : base()
        {
        }

        public DragEventArgs(double _horizontalChange, double _verticalChange)
            : base()
        {
            HorizontalChange = _horizontalChange;
            VerticalChange = _verticalChange;
        }
    }

    public class DragRoutedEventArgs : RoutedEventArgs, IDragEventArgs
    {
        public Point Position { get; set; }

        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }

        public DragRoutedEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Only the routed base is set here; Position and the change values stay zero until they
        /// are assigned.
        /// </summary>
        public DragRoutedEventArgs(RoutedEvent _event, Object _src)
            : base(_event, _src)
        {
        }
    }

}
