/*
 * Pairs a control template with the range of widths and heights for which it applies. IsSelectable
 * tests a size against that range using the close-enough comparisons of DoubleUtil. The minimums
 * start at 0 and the maximums at positive infinity, so a new instance accepts every non-negative
 * size. The collection type holds several such entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using sybelio;

namespace Connecter.Controls
{
    public class SizeControlTemplate
    {
        public SizeControlTemplate()
        {
            maxWidth = Double.PositiveInfinity;
            maxHeight = Double.PositiveInfinity;
        }

        public System.Windows.Controls.ControlTemplate Template
        {
            get { return controlTemplate; }
            set { controlTemplate = value; }
        }

        public double MinWidth
        {
            get { return minWidth; }
            set { minWidth = value; }
        }

        public double MaxWidth
        {
            get { return maxWidth; }
            set { maxWidth = value; }
        }

        public double MinHeight
        {
            get { return minHeight; }
            set { minHeight = value; }
        }

        public double MaxHeight
        {
            get { return maxHeight; }
            set { maxHeight = value; }
        }

        /// <summary>
        /// All four bounds are inclusive, with a small tolerance. Example: with MinWidth 100 and
        /// MaxWidth 200, a width of 200 passes and a width of 250 fails.
        /// </summary>
        public bool IsSelectable(Size size)
        {
            return DoubleUtil.LessThanOrClose(minWidth, size.Width) &&
                DoubleUtil.GreaterThanOrClose(maxWidth, size.Width) &&
                DoubleUtil.LessThanOrClose(minHeight, size.Height) &&
                DoubleUtil.GreaterThanOrClose(maxHeight, size.Height);
        }

        #region private vars
        private ControlTemplate controlTemplate;
        private double minWidth;
        private double maxWidth;
        private double minHeight;
        private double maxHeight; 
        #endregion //private vars

    }

    public class SizeControlTemplateCollection : System.Collections.ObjectModel.Collection<SizeControlTemplate>
    { }
}
