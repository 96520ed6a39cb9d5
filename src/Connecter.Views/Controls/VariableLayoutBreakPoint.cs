/*
 * A width threshold, settable from XAML, that VariableLayoutWrapPanel tests against its available
 * width to choose a column count.
 */
using System.Windows;

namespace Connecter.Controls
{
    public class VariableLayoutBreakPoint : DependencyObject
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(VariableLayoutBreakPoint), new PropertyMetadata(0.0));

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
        /// Strictly greater: with Size 600, a width of 600 does not break.
        /// </summary>
        public bool ShouldBreak(double availableSize)
        {
            return availableSize > Size;
        }

    }
}
