/*
 * Describes one resize step and provides helpers for reading handle positions. RectResingInfo
 * holds the width and height change, the dragged handle and the allowed directions, and its
 * predicates read those values; ResizingAdorner builds one for each thumb drag delta. RectPosUtils
 * tells which side a RectPos lies on, joins two sides into a corner, and derives the resize
 * directions a handle implies.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows;

    public class RectResingInfo
    {
        public RectPos ResizingHandle { get; set; }
        public ResizeDir ResizingDir { get; set; }

		public double WidthChange { get; set; }
		public double HeightChange { get; set; }

		public bool IsPassiveMode { get; set; }

        public RectResingInfo()
        {
        }

        public RectResingInfo(double _width, double _height, RectPos _handle, ResizeDir _dir)
        {
            this.WidthChange = _width;
            this.HeightChange = _height;
            this.ResizingHandle = _handle;
            this.ResizingDir = _dir;
        }

        /// <summary>
        /// A change counts only when DoubleUtil.IsZero does not treat it as zero; the same test
        /// applies to height below.
        /// </summary>
        public bool IsWidthChanged()
        {
            return !DoubleUtil.IsZero(this.WidthChange);
        }

        public bool IsHeightChanged()
        {
            return !DoubleUtil.IsZero(this.HeightChange);
        }

        public bool IsResizingHandleOnLeftSide()
        {
            return RectPosUtils.IsOnLeftSide(this.ResizingHandle);
        }

        public bool IsResizingHandleOnTopSide()
        {
            return RectPosUtils.IsOnTopSide(this.ResizingHandle);
        }

        public bool IsResizingHorizontally()
        {
            // Requires every bit of HORIZONTAL to be present, so a ResizingDir that also holds
            // other bits still passes.
            return (this.ResizingDir & ResizeDir.HORIZONTAL) == ResizeDir.HORIZONTAL;
        }

        public bool IsResizingVertically()
        {
            return (this.ResizingDir & ResizeDir.VERTICAL) == ResizeDir.VERTICAL;
        }
    }

    public static class RectPosUtils
    {
        public static bool IsOnLeftSide(RectPos _rectpos)
        {
            return (_rectpos == RectPos.LEFT) ||
                   (_rectpos == RectPos.TOP_LEFT) ||
                   (_rectpos == RectPos.BOTTOM_LEFT);
        }

        public static bool IsOnTopSide(RectPos _rectpos)
        {
            return (_rectpos == RectPos.TOP) ||
                   (_rectpos == RectPos.TOP_LEFT) ||
                   (_rectpos == RectPos.TOP_RIGHT);
        }

        public static RectPos Combine(RectPos _a, RectPos _b)
        {
            // A zero RectPos acts as identity: the other argument comes back unchanged, so
            // Combine(0, x) returns x even when x is a corner.
            if (_a == 0)
            {
                return _b;
            }
            else if (_b == 0)
            {
                return _a;
            }

            // The swap orders the pair by enum value, so each corner needs only one ordered test
            // below.
            if (_a > _b)
            {
                // swap
                RectPos swap = _a;
                _a = _b;
                _b = swap;
            }

            if (_a == RectPos.LEFT && _b == RectPos.TOP)
            {
                return RectPos.TOP_LEFT;
            }
            else if (_a == RectPos.TOP && _b == RectPos.RIGHT)
            {
                return RectPos.TOP_RIGHT;
            }
            else if (_a == RectPos.RIGHT && _b == RectPos.BOTTOM)
            {
                return RectPos.BOTTOM_RIGHT;
            }
            else if (_a == RectPos.LEFT && _b == RectPos.BOTTOM)
            {
                return RectPos.BOTTOM_LEFT;
            }

            // Every other pair throws, including two equal sides, opposite sides such as LEFT and
            // RIGHT, and any corner paired with a nonzero value.
            throw new ArgumentException("not valid parameters");
        }

        /// <summary>
        /// Sides map to a single axis; every other value, corners and 0 included, gives BOTH.
        /// ResizingThumb uses this when no direction is given.
        /// </summary>
        public static ResizeDir AssumeResizeDir(RectPos _rectpos)
        {
            if (_rectpos == RectPos.LEFT || _rectpos == RectPos.RIGHT)
            {
                return ResizeDir.HORIZONTAL;
            }
            if (_rectpos == RectPos.TOP || _rectpos == RectPos.BOTTOM)
            {
                return ResizeDir.VERTICAL;
            }
            return ResizeDir.BOTH;
        }
    }
}
