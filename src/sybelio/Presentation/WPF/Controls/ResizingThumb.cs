/*
 * Resize grips that record which side or corner they sit on and which directions they may move.
 * Position and Direction are read-only dependency properties, and the constructors set them once;
 * when no direction is given, RectPosUtils.AssumeResizeDir derives it from the position.
 * AngleResizingThumb always moves in both directions, while SideResizingThumb takes a given or
 * derived direction. Each subclass overrides its default style key so a theme can style corners
 * and sides apart.
 */
namespace sybelio.Presentation.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class ResizingThumb : Thumb
    {
		public static readonly DependencyPropertyKey PositionPropertyKey =
            DependencyProperty.RegisterReadOnly("Position", typeof(RectPos), typeof(ResizingThumb), new PropertyMetadata(RectPos.BOTTOM_RIGHT));
        public static readonly DependencyProperty PositionProperty = PositionPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey DirectionPropertyKey =
            DependencyProperty.RegisterReadOnly("Direction", typeof(ResizeDir), typeof(ResizingThumb), new PropertyMetadata(ResizeDir.BOTH));
        public static readonly DependencyProperty DirectionProperty = DirectionPropertyKey.DependencyProperty;

        public RectPos Position
        {
            get
            {
                return (RectPos)this.GetValue(PositionProperty);
            }
            private set
            {
                this.SetValue(PositionPropertyKey, value);
            }
        }

        public ResizeDir Direction
        {
            get
            {
                return (ResizeDir)this.GetValue(DirectionProperty);
            }
            private set
            {
                this.SetValue(DirectionPropertyKey, value);
            }
        }

        /// <summary>
        /// Example: new ResizingThumb(RectPos.TOP) gets Direction VERTICAL, while a corner gets
        /// BOTH.
        /// </summary>
        public ResizingThumb(RectPos pos)
            : this(pos, RectPosUtils.AssumeResizeDir(pos))
        {
        }

        public ResizingThumb(RectPos pos, ResizeDir dir)
            : base()
        {
            this.Position = pos;
            this.Direction = dir;
        }
    }

    public class AngleResizingThumb : ResizingThumb
    {
        static AngleResizingThumb()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AngleResizingThumb), new FrameworkPropertyMetadata(typeof(AngleResizingThumb)));
        }

        /// <summary>
        /// Corners skip AssumeResizeDir and pass BOTH directly.
        /// </summary>
        public AngleResizingThumb(RectPos pos)
            : base(pos, ResizeDir.BOTH)
        {
        }
    }

    public class SideResizingThumb : ResizingThumb
    {
        static SideResizingThumb()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SideResizingThumb), new FrameworkPropertyMetadata(typeof(SideResizingThumb)));
        }

        public SideResizingThumb(RectPos pos)
            : base(pos)
        {
        }

        public SideResizingThumb(RectPos pos, ResizeDir dir)
            : base(pos, dir)
        {
        }
    }
}
