/*
 * An Image that shows one of four states: normal, hovered, selected or disabled. Each state can be
 * given as a bitmap or a drawing brush. CurrentState is coerced, so a switch to hovered, selected
 * or disabled takes effect only when that state has a bitmap or brush; otherwise the current state
 * is kept. When UseImageSize is true, layout uses the pixel size of the current state's bitmap,
 * falling back to the normal bitmap. Rendering draws the current state's bitmap, or else its
 * brush, over the full actual size, and sets the inherited Source to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sybelio.Presentation.WPF.Diagnostics;

namespace Connecter.Controls
{
    public class StatesIcon : Image
    {
        static StatesIcon()
        {
            // The state bitmaps and brushes are registered with no options or callbacks, so
            // changing one does not itself invalidate measure or render.
            NormalStateImageProperty = DependencyProperty.Register("NormalStateImage", typeof(BitmapSource), typeof(StatesIcon), new PropertyMetadata(null));
            HoveredStateImageProperty = DependencyProperty.Register("HoveredStateImage", typeof(BitmapSource), typeof(StatesIcon), new PropertyMetadata(null));
            SelectedStateImageProperty = DependencyProperty.Register("SelectedStateImage", typeof(BitmapSource), typeof(StatesIcon), new PropertyMetadata(null));
            DisabledStateImageProperty = DependencyProperty.Register("DisabledStateImage", typeof(BitmapSource), typeof(StatesIcon), new PropertyMetadata(null));

            NormalStateDrawingBrushProperty = DependencyProperty.Register("NormalStateDrawingBrush", typeof(DrawingBrush), typeof(StatesIcon), new PropertyMetadata(null));
            HoveredStateDrawingBrushProperty = DependencyProperty.Register("HoveredStateDrawingBrush", typeof(DrawingBrush), typeof(StatesIcon), new PropertyMetadata(null));
            SelectedStateDrawingBrushProperty = DependencyProperty.Register("SelectedStateDrawingBrush", typeof(DrawingBrush), typeof(StatesIcon), new PropertyMetadata(null));
            DisabledStateDrawingBrushProperty = DependencyProperty.Register("DisabledStateDrawingBrush", typeof(DrawingBrush), typeof(StatesIcon), new PropertyMetadata(null));

            UseImageSizeProperty = DependencyProperty.Register("UseImageSize", typeof(bool), typeof(StatesIcon), new PropertyMetadata(true));
            // CurrentState is AffectsRender only, so a state change redraws but does not
            // remeasure. The coerce callback runs on every set.
            CurrentStateProperty = DependencyProperty.Register("CurrentState", typeof(IconStates), typeof(StatesIcon), new FrameworkPropertyMetadata(IconStates.Normal, FrameworkPropertyMetadataOptions.AffectsRender, OnCurrentStateChanged, CoerceCurrentState));
        }

        #region dependency properties
        public static readonly DependencyProperty NormalStateImageProperty;
        public static readonly DependencyProperty HoveredStateImageProperty;
        public static readonly DependencyProperty SelectedStateImageProperty;
        public static readonly DependencyProperty DisabledStateImageProperty;

        public static readonly DependencyProperty NormalStateDrawingBrushProperty;
        public static readonly DependencyProperty HoveredStateDrawingBrushProperty;
        public static readonly DependencyProperty SelectedStateDrawingBrushProperty;
        public static readonly DependencyProperty DisabledStateDrawingBrushProperty;

        public static readonly DependencyProperty UseImageSizeProperty;
        public static readonly DependencyProperty CurrentStateProperty;

        public BitmapSource NormalStateImage
        {
            get { return (BitmapSource)GetValue(NormalStateImageProperty); }
            set { SetValue(NormalStateImageProperty, value); }
        }

        public BitmapSource HoveredStateImage
        {
            get { return (BitmapSource)GetValue(HoveredStateImageProperty); }
            set { SetValue(HoveredStateImageProperty, value); }
        }

        public BitmapSource SelectedStateImage
        {
            get { return (BitmapSource)GetValue(SelectedStateImageProperty); }
            set { SetValue(SelectedStateImageProperty, value); }
        }

        public BitmapSource DisabledStateImage
        {
            get { return (BitmapSource)GetValue(DisabledStateImageProperty); }
            set { SetValue(DisabledStateImageProperty, value); }
        }

        public DrawingBrush NormalStateDrawingBrush
        {
            get { return (DrawingBrush)GetValue(NormalStateDrawingBrushProperty); }
            set { SetValue(NormalStateDrawingBrushProperty, value); }
        }

        public DrawingBrush HoveredStateDrawingBrush
        {
            get { return (DrawingBrush)GetValue(HoveredStateDrawingBrushProperty); }
            set { SetValue(HoveredStateDrawingBrushProperty, value); }
        }

        public DrawingBrush SelectedStateDrawingBrush
        {
            get { return (DrawingBrush)GetValue(SelectedStateDrawingBrushProperty); }
            set { SetValue(SelectedStateDrawingBrushProperty, value); }
        }

        public DrawingBrush DisabledStateDrawingBrush
        {
            get { return (DrawingBrush)GetValue(DisabledStateDrawingBrushProperty); }
            set { SetValue(DisabledStateDrawingBrushProperty, value); }
        }

        public Boolean UseImageSize
        {
            get { return (Boolean)GetValue(UseImageSizeProperty); }
            set { SetValue(UseImageSizeProperty, value); }
        }

        public IconStates CurrentState
        {
            get { return (IconStates)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }
        #endregion

        #region change properties
        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Normal is always accepted. Example: the state is Normal and Hovered is set while no
        /// hovered bitmap or brush exists; the callback returns si.CurrentState, the existing
        /// Normal, so the state stays Normal. A refused request is not re-checked when a hovered
        /// bitmap is added later, because nothing calls CoerceValue.
        /// </summary>
        private static object CoerceCurrentState(DependencyObject d, object baseValue)
        {
            IconStates newVal = (IconStates)baseValue;
            StatesIcon si = (StatesIcon)d;

            switch (newVal)
            {
                case IconStates.Hovered:
                    return si.HasHoveredState ? baseValue : si.CurrentState;
                case IconStates.Selected:
                    return si.HasSelectedState ? baseValue : si.CurrentState;
                case IconStates.Disabled:
                    return si.HasDisabledState ? baseValue : si.CurrentState;
            }

            return baseValue;
        }
        #endregion

        /// <summary>
        /// A state counts as present when either its bitmap or its brush is set.
        /// </summary>
        public Boolean HasHoveredState { get { return HoveredStateImage != null || HoveredStateDrawingBrush != null; } }
        public Boolean HasSelectedState { get { return SelectedStateImage != null || SelectedStateDrawingBrush != null; } }
        public Boolean HasDisabledState { get { return DisabledStateImage != null || DisabledStateDrawingBrush != null; } }

        /// <summary>
        /// Uses PixelWidth and PixelHeight, so DPI is not taken into account. Example: state
        /// Hovered with only a brush and a 32x24 normal bitmap; GetRenderImage returns null, the
        /// normal bitmap is used, and the desired size is 32x24.
        /// </summary>
        protected override Size MeasureOverride(System.Windows.Size constraint)
        {
            if (UseImageSize)
            {
                BitmapSource renderImage = GetRenderImage() ?? NormalStateImage;
                if (renderImage != null)
                    return new Size(renderImage.PixelWidth, renderImage.PixelHeight);
            }

            // With no bitmap, or with UseImageSize false, the control takes the constraint, and an
            // unbounded axis counts as 0. In a horizontal StackPanel, for example, the width
            // becomes 0.
            return new Size(double.IsInfinity(constraint.Width) ? 0.0 : constraint.Width,
                            double.IsInfinity(constraint.Height) ? 0.0 : constraint.Height);
        }

        /// <summary>
        /// When a bitmap is available, its pixel size replaces the size offered by the parent.
        /// </summary>
        protected override Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            if (UseImageSize)
            {
                BitmapSource renderImage = GetRenderImage() ?? NormalStateImage;
                if (renderImage != null)
                    return new Size(renderImage.PixelWidth, renderImage.PixelHeight);
            }

            return arrangeSize;
        }

        #region draw methods
        /// <summary>
        /// Returns null when the current state has no bitmap; any other enum value also gives null.
        /// </summary>
        private BitmapSource GetRenderImage()
        {
            BitmapSource renderImage = null;

            switch (CurrentState)
            {
                case IconStates.Normal: renderImage = NormalStateImage; break;
                case IconStates.Hovered: renderImage = HoveredStateImage; break;
                case IconStates.Selected: renderImage = SelectedStateImage; break;
                case IconStates.Disabled: renderImage = DisabledStateImage; break;
            }

            return renderImage;
        }

        private DrawingBrush GetRenderBrush()
        {
            DrawingBrush renderBrush = null;

            switch (CurrentState)
            {
                case IconStates.Normal: renderBrush = NormalStateDrawingBrush; break;
                case IconStates.Hovered: renderBrush = HoveredStateDrawingBrush; break;
                case IconStates.Selected: renderBrush = SelectedStateDrawingBrush; break;
                case IconStates.Disabled: renderBrush = DisabledStateDrawingBrush; break;
            }

            return renderBrush;
        }

        /// <summary>
        /// The bitmap wins when both a bitmap and a brush are set. Either one is stretched over the
        /// arranged size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect renderRect = new Rect(0.0, 0.0, ActualWidth, ActualHeight);

            //пробуем нарисовать изображением
            BitmapSource renderImage = GetRenderImage();
            if (renderImage != null)
            {
                // base.OnRender is never called, so Image's own drawing is not used. Source just
                // mirrors the bitmap being drawn here and is set to null when a brush is drawn.
                Source = renderImage;
                drawingContext.DrawImage(renderImage, renderRect);
                return;
            }

            //иначе пробуем нарисовать кистью
            DrawingBrush renderBrush = GetRenderBrush();
            // When the current state has neither a bitmap nor a brush, nothing is drawn.
            if (renderBrush != null)
            {
                Source = null;			//нарисуем кистью, значит картинки нет
                drawingContext.DrawRectangle(renderBrush, null, renderRect);
                return;
            }

            //для этого состояния ничего не задано, хоть для нормального
            Verify.IsTrue(true, "StatesIcon - nothing to render");
        }
        #endregion
    }
}
