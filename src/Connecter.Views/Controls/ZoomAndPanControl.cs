using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Connecter.Controls.ZoomAndPanControls;

namespace Connecter.Controls
{
    /// <summary>
    /// Shows its content zoomed by <see cref="ContentScale"/> and panned so that the content point
    /// (<see cref="ContentOffsetX"/>, <see cref="ContentOffsetY"/>) sits at the control's top left
    /// corner. Zooming steps through the fixed scales of <see cref="FixedContentScaleBehavior"/>.
    /// The input (mouse, wheel) is handled by whoever hosts the control.
    /// </summary>
    public class ZoomAndPanControl : ContentControl
    {
        public static readonly DependencyProperty ContentScaleProperty =
            DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(1.0, OnTransformPropertyChanged, CoerceContentScale));

        public static readonly DependencyProperty ContentOffsetXProperty =
            DependencyProperty.Register("ContentOffsetX", typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(0.0, OnTransformPropertyChanged));

        public static readonly DependencyProperty ContentOffsetYProperty =
            DependencyProperty.Register("ContentOffsetY", typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(0.0, OnTransformPropertyChanged));

        public static readonly DependencyProperty ContentFitModeProperty =
            DependencyProperty.Register("ContentFitMode", typeof(ContentFitMode), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(ContentFitMode.FitOnlyLarge, OnContentFitModeChanged));

        private readonly ScaleTransform mScaleTransform = new ScaleTransform();
        private readonly TranslateTransform mTranslateTransform = new TranslateTransform();
        private FrameworkElement mContentElement;

        public ZoomAndPanControl()
        {
            ClipToBounds = true;
            SizeChanged += (s, e) => ApplyFitMode();
        }

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        public ContentFitMode ContentFitMode
        {
            get { return (ContentFitMode)GetValue(ContentFitModeProperty); }
            set { SetValue(ContentFitModeProperty, value); }
        }

        /// <summary>
        /// Zooms one step in or out, keeping the content point under the given point (in this
        /// control's coordinates) where it is.
        /// </summary>
        public void ZoomAboutPoint(ZoomMode zoomMode, Point zoomCenter)
        {
            double oldScale = ContentScale;
            double contentX = ContentOffsetX + (zoomCenter.X / oldScale);
            double contentY = ContentOffsetY + (zoomCenter.Y / oldScale);

            ContentScale = FixedContentScaleBehavior.GetNewContentScale(zoomMode, oldScale);

            double newScale = ContentScale;
            ContentOffsetX = contentX - (zoomCenter.X / newScale);
            ContentOffsetY = contentY - (zoomCenter.Y / newScale);
        }

        /// <summary>
        /// Fits the content in the control by its fit mode; with <see cref="Controls.ContentFitMode.DoNotFit"/>
        /// shows it at its own size, centred on the given content point.
        /// </summary>
        public void FitContent(Point contentPoint)
        {
            if (ContentFitMode == ContentFitMode.DoNotFit)
            {
                ContentScale = 1.0;
                ContentOffsetX = contentPoint.X - (ActualWidth / 2);
                ContentOffsetY = contentPoint.Y - (ActualHeight / 2);
                return;
            }

            ApplyFitMode();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (mContentElement != null)
            {
                mContentElement.SizeChanged -= OnContentSizeChanged;
                mContentElement.RenderTransform = Transform.Identity;
            }

            mContentElement = newContent as FrameworkElement;
            if (mContentElement != null)
            {
                var group = new TransformGroup();
                group.Children.Add(mTranslateTransform);
                group.Children.Add(mScaleTransform);
                mContentElement.RenderTransformOrigin = new Point(0, 0);
                mContentElement.RenderTransform = group;
                mContentElement.HorizontalAlignment = HorizontalAlignment.Left;
                mContentElement.VerticalAlignment = VerticalAlignment.Top;
                mContentElement.SizeChanged += OnContentSizeChanged;
            }
            UpdateTransform();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The content takes the size it wants; the zoom decides how much of it shows.
            base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));

            double width = double.IsInfinity(constraint.Width) ? 0 : constraint.Width;
            double height = double.IsInfinity(constraint.Height) ? 0 : constraint.Height;
            return new Size(width, height);
        }

        private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyFitMode();
        }

        /// <summary>
        /// Fit shows the whole content centred; FitOnlyLarge does so only for content larger than
        /// the control, and shows smaller content at its own size, centred.
        /// </summary>
        private void ApplyFitMode()
        {
            if (mContentElement == null || ContentFitMode == ContentFitMode.DoNotFit)
            {
                return;
            }

            double contentWidth = mContentElement.ActualWidth;
            double contentHeight = mContentElement.ActualHeight;
            if (contentWidth <= 0 || contentHeight <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            double scale = Math.Min(ActualWidth / contentWidth, ActualHeight / contentHeight);
            if (ContentFitMode == ContentFitMode.FitOnlyLarge && scale > 1.0)
            {
                scale = 1.0;
            }

            ContentScale = scale;
            ContentOffsetX = (contentWidth / 2) - (ActualWidth / 2 / scale);
            ContentOffsetY = (contentHeight / 2) - (ActualHeight / 2 / scale);
        }

        private void UpdateTransform()
        {
            mScaleTransform.ScaleX = ContentScale;
            mScaleTransform.ScaleY = ContentScale;
            mTranslateTransform.X = -ContentOffsetX;
            mTranslateTransform.Y = -ContentOffsetY;
        }

        private static void OnTransformPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomAndPanControl)d).UpdateTransform();
        }

        private static void OnContentFitModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomAndPanControl)d).ApplyFitMode();
        }

        private static object CoerceContentScale(DependencyObject d, object value)
        {
            double scale = (double)value;
            return scale > 0 ? scale : 1.0;
        }
    }
}
