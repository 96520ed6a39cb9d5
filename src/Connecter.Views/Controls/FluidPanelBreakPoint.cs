/*
 * A width threshold, settable from XAML as a dependency property, that the panels test against
 * their available width to choose a column count.
 */
using System.Windows;

namespace Connecter.Controls
{
    public class FluidPanelBreakPoint : DependencyObject
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(FluidPanelBreakPoint), new PropertyMetadata(0.0));

        public double Size
        {
            get
            {
                return (double)GetValue(SizeProperty);
            }
            set
            {
                SetValue(SizeProperty, value);
            }
        }

        /// <summary>
        /// True only when the width is strictly greater than Size: with Size 600, a width of 600
        /// gives false and 601 gives true.
        /// </summary>
        public bool ShouldBreak(double availableSize)
        {
            return availableSize > Size;
        }

    }
}
