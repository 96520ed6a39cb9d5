/*
 * Maps a RectPos to a grip with a suitable cursor. Sides become SideResizingThumb limited to one
 * axis with an east-west or north-south cursor, and corners become AngleResizingThumb with the
 * diagonal cursor for that corner.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows.Input;

	internal static class ResizingThumbFactory
	{
		public static ResizingThumb Build(RectPos pos)
		{
			switch (pos)
			{
				case RectPos.LEFT:
					return new SideResizingThumb(RectPos.LEFT, ResizeDir.HORIZONTAL) { Cursor = Cursors.SizeWE };
				case RectPos.TOP:
					return new SideResizingThumb(RectPos.TOP, ResizeDir.VERTICAL) { Cursor = Cursors.SizeNS };
				case RectPos.RIGHT:
					return new SideResizingThumb(RectPos.RIGHT, ResizeDir.HORIZONTAL) { Cursor = Cursors.SizeWE };
				case RectPos.BOTTOM:
					return new SideResizingThumb(RectPos.BOTTOM, ResizeDir.VERTICAL) { Cursor = Cursors.SizeNS };
				case RectPos.TOP_LEFT:
					return new AngleResizingThumb(RectPos.TOP_LEFT) { Cursor = Cursors.SizeNWSE };
				case RectPos.TOP_RIGHT:
					return new AngleResizingThumb(RectPos.TOP_RIGHT) { Cursor = Cursors.SizeNESW };
				case RectPos.BOTTOM_RIGHT:
					return new AngleResizingThumb(RectPos.BOTTOM_RIGHT) { Cursor = Cursors.SizeNWSE };
				case RectPos.BOTTOM_LEFT:
					return new AngleResizingThumb(RectPos.BOTTOM_LEFT) { Cursor = Cursors.SizeNESW };

				default:
					// Every other value, including 0 or a combination of flags, throws, and the
					// message names the value.
					throw new ArgumentException($"not valid RectPos - {pos}");
			}
		}
	}
}
