/*
 * Describes one resize step and maps handle positions to sides and resize directions.
 * RectResingInfo stores the width and height deltas together with the handle being dragged and the
 * allowed direction. Its queries rely on DoubleUtil and RectPosUtil to answer whether a size
 * changed and which edges move.
 */
using sybelio;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Controls
{
    public class RectResingInfo
    {
        public RectPos ResizingHandle { get; private set; }
        public ResizeDir ResizingDir { get; private set; }

        public double WidthChange { get; private set; }
        public double HeightChange { get; private set; }

        /// <summary>
         /// used if resizing a node is due to resizing of a scopenode: true => position changes, not autoresizing
         /// </summary>
        public bool IsPassiveMode { get; set; }

        public RectResingInfo()
            : base()
        {
        }

        public RectResingInfo(double widthChange, double heightChange, RectPos handle, ResizeDir dir)
            : base()
        {
            WidthChange = widthChange;
            HeightChange = heightChange;
            ResizingHandle = handle;
            ResizingDir = dir;
        }

        public bool IsWidthChanged()
        {
            return !DoubleUtil.IsZero(WidthChange);
        }

        public bool IsHeightChanged()
        {
            return !DoubleUtil.IsZero(HeightChange);
        }

        public bool IsResizingHandleOnLeftSide()
        {
            return RectPosUtil.IsOnLeftSide(ResizingHandle);
        }

        public bool IsResizingHandleOnTopSide()
        {
            return RectPosUtil.IsOnTopSide(ResizingHandle);
        }

        /// <summary>
        /// True only when every HORIZONTAL bit is set in ResizingDir, so a combined value that
        /// includes those bits also passes.
        /// </summary>
        public bool IsResizingHorizontally()
        {
            return (ResizingDir & ResizeDir.HORIZONTAL) == ResizeDir.HORIZONTAL;
        }

        public bool IsResizingVertically()
        {
            return (ResizingDir & ResizeDir.VERTICAL) == ResizeDir.VERTICAL;
        }
    }

    public static class RectPosUtil
    {
        /// <returns>True on Left, TopLeft or BottomLeft, false otherwise</returns>
        public static bool IsOnLeftSide(RectPos rectpos)
        {
            return rectpos == RectPos.LEFT ||
                   rectpos == RectPos.TOP_LEFT ||
                   rectpos == RectPos.BOTTOM_LEFT;
        }

        public static bool IsOnTopSide(RectPos rectpos)
        {
            return rectpos == RectPos.TOP ||
                   rectpos == RectPos.TOP_LEFT ||
                   rectpos == RectPos.TOP_RIGHT;
        }

        /// <summary>
        /// Merges two side handles into the corner between them. NONE acts as identity, so
        /// Combine(NONE, TOP) gives TOP and Combine(NONE, NONE) gives NONE.
        /// </summary>
        public static RectPos Combine(RectPos a, RectPos b)
        {
            if (a == RectPos.NONE) return b;
            if (b == RectPos.NONE) return a;

            // Ordering the pair by enum value lets each check below cover both argument orders. A
            // pair that is not two adjacent sides, such as LEFT with LEFT or LEFT with RIGHT,
            // matches nothing and throws ArgumentException.
            if (a > b)
            {
                RectPos tmp = a;
                a = b;
                b = tmp;
            }

            if (a == RectPos.LEFT && b == RectPos.TOP) return RectPos.TOP_LEFT;
            if (a == RectPos.TOP && b == RectPos.RIGHT) return RectPos.TOP_RIGHT;
            if (a == RectPos.RIGHT && b == RectPos.BOTTOM) return RectPos.BOTTOM_RIGHT;
            if (a == RectPos.LEFT && b == RectPos.BOTTOM) return RectPos.BOTTOM_LEFT;

            throw new ArgumentException("not valid parameters");
        }

        /// <summary>
        /// Side handles move along one axis: LEFT or RIGHT horizontally, TOP or BOTTOM vertically.
        /// Every other value, corners and NONE included, yields BOTH.
        /// </summary>
        public static ResizeDir AssumeResizeDir(RectPos rectpos)
        {
            if (rectpos == RectPos.LEFT || rectpos == RectPos.RIGHT) return ResizeDir.HORIZONTAL;
            if (rectpos == RectPos.TOP || rectpos == RectPos.BOTTOM) return ResizeDir.VERTICAL;
            return ResizeDir.BOTH;
        }
    }
}
