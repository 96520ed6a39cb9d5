/*
 * An Image that, while IgnoreDpi is on and the source is a bitmap, sizes itself from the bitmap's
 * pixel count mapped to device-independent units instead of from the bitmap's own DPI.
 * MeasureOverride computes that size and caches it in a field, and ArrangeOverride returns the
 * cached value, so arrange depends on a measure having run first.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Connecter.Controls
{
    public class DpiAgnosticImage : Image
    {
        public bool IgnoreDpi
        {
            get { return (bool)GetValue(IgnoreDpiProperty); }
            set { SetValue(IgnoreDpiProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the DPI-ignoring layout applies unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty IgnoreDpiProperty =
            DependencyProperty.Register("IgnoreDpi", typeof(bool),
              typeof(DpiAgnosticImage), new PropertyMetadata(true));
              
        private Size mDesiredSize;
        
        public DpiAgnosticImage()
        {
            mDesiredSize = new Size();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            BitmapSource bitmap = Source as BitmapSource;
            if (!IgnoreDpi || bitmap == null)
                return base.MeasureOverride(constraint);

            var source = PresentationSource.FromVisual(this);
            // With no presentation source yet, the previously cached size is returned, which
            // starts as 0x0.
            if (source != null)
            {
                Matrix m = source.CompositionTarget.TransformFromDevice;
                Vector dpi = new Vector(bitmap.PixelWidth, bitmap.PixelHeight);
                // For example, 100 pixels at a 150% display scale become about 66.7 units.
                Vector sizeInDevice = m.Transform(dpi);
                Size bitmapSize = new Size(sizeInDevice.X, sizeInDevice.Y);

                Size scale = ViewboxEx.ComputeScaleFactor(constraint, bitmapSize, Stretch, StretchDirection);
                mDesiredSize = new Size(bitmapSize.Width * scale.Width, bitmapSize.Height * scale.Height);
            }

            return mDesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            BitmapSource bitmap = Source as BitmapSource;
            if (!IgnoreDpi || bitmap == null)
                return base.ArrangeOverride(arrangeSize);
            else
                return mDesiredSize;
        }
    }
}
