/*
 * Thumb types that record which edge or corner of a rectangle they resize (Position) and along
 * which axes (Direction). Both are read-only dependency properties set once in the constructor.
 * The side and corner subclasses override their default style key, so each looks up its own theme
 * style. ResizingThumbFactory maps each of the eight RectPos handles to one thumb. A side thumb is
 * limited to one axis and a corner thumb moves on both. Each gets the matching resize cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Controls
{
    public class ResizingThumb : Thumb
    {
        public RectPos Position
        {
            get { return (RectPos)GetValue(PositionProperty); }
            private set { SetValue(PositionPropertyKey, value);  }
        }

        //dependency property
        private static readonly DependencyPropertyKey PositionPropertyKey
            = DependencyProperty.RegisterReadOnly(
                  "Position"
                , typeof(RectPos)
                , typeof(ResizingThumb)
                , new PropertyMetadata(RectPos.BOTTOM_RIGHT));

        /// <summary>
        /// Bindings and styles can read this, but only the private key can set it. The BOTTOM_RIGHT
        /// metadata default is always replaced by the constructor.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = PositionPropertyKey.DependencyProperty;


        public ResizeDir Direction
        {
            get { return (ResizeDir)GetValue(DirectionProperty); }
            private set { SetValue(DirectionPropertyKey, value); }
        }

        //dependency property
        private static readonly DependencyPropertyKey DirectionPropertyKey
            = DependencyProperty.RegisterReadOnly(
                  "Direction"
                , typeof(ResizeDir)
                , typeof(ResizingThumb)
                , new PropertyMetadata(ResizeDir.BOTH));

        /// <summary>
        /// The BOTH default in the metadata is likewise replaced by the constructor value.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DirectionPropertyKey.DependencyProperty;


        /// <summary>
        /// The direction comes from RectPosUtil.AssumeResizeDir for the given position.
        /// </summary>
        public ResizingThumb(RectPos pos) : this(pos, RectPosUtil.AssumeResizeDir(pos))
        {
        }

        public ResizingThumb(RectPos pos, ResizeDir dir)
        {
            Position = pos;
            Direction = dir;
        }
    }

    public class AngleResizingThumb : ResizingThumb
    {
        static AngleResizingThumb()
        {
            // WPF then looks up a style keyed by AngleResizingThumb instead of the inherited Thumb
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AngleResizingThumb), new FrameworkPropertyMetadata(typeof(AngleResizingThumb)));
        }

        /// <summary>
        /// A corner thumb always resizes on both axes, whatever the position.
        /// </summary>
        public AngleResizingThumb(RectPos pos) : base(pos, ResizeDir.BOTH)
        {
            
        }
    }

    public class SideResizingThumb : ResizingThumb
    {
        static SideResizingThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SideResizingThumb), new FrameworkPropertyMetadata(typeof(SideResizingThumb)));
        }

        public SideResizingThumb(RectPos pos) : base(pos)
        {

        }

        public SideResizingThumb(RectPos pos, ResizeDir dir)
            : base(pos, dir)
        {
        }
    }

    internal static class ResizingThumbFactory
    {
        /// <summary>
        /// Example: TOP gives a SideResizingThumb limited to VERTICAL with the SizeNS cursor. Side
        /// thumbs get their axis passed explicitly here, so AssumeResizeDir is not used.
        /// </summary>
        public static ResizingThumb Build(RectPos pos)
        {
            switch(pos)
            {
                case RectPos.LEFT: return new SideResizingThumb(RectPos.LEFT, ResizeDir.HORIZONTAL) { Cursor = Cursors.SizeWE };
                case RectPos.TOP: return new SideResizingThumb(RectPos.TOP, ResizeDir.VERTICAL) { Cursor = Cursors.SizeNS };
                case RectPos.RIGHT: return new SideResizingThumb(RectPos.RIGHT, ResizeDir.HORIZONTAL) { Cursor = Cursors.SizeWE };
                case RectPos.BOTTOM: return new SideResizingThumb(RectPos.BOTTOM, ResizeDir.VERTICAL) { Cursor = Cursors.SizeNS };
                
                case RectPos.TOP_LEFT: return new AngleResizingThumb(RectPos.TOP_LEFT) { Cursor = Cursors.SizeNWSE };
                case RectPos.TOP_RIGHT: return new AngleResizingThumb(RectPos.TOP_RIGHT) { Cursor = Cursors.SizeNESW };
                case RectPos.BOTTOM_RIGHT: return new AngleResizingThumb(RectPos.BOTTOM_RIGHT) { Cursor = Cursors.SizeNWSE };
                case RectPos.BOTTOM_LEFT: return new AngleResizingThumb(RectPos.BOTTOM_LEFT) { Cursor = Cursors.SizeNESW };
                default:
                    // Any other value, including a combination of flags, is rejected here.
                    throw new ArgumentException("not valid RectPos - " + pos);
            }
        }
    }
}
