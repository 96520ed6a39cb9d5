namespace sybelio.Presentation.WPF.Controls
{
	using System;

	/// <summary>
	/// An edge or corner of a rectangle. Each value is its own bit, so a set of allowed resize
	/// handles is an OR of them; the order LEFT &lt; TOP &lt; RIGHT &lt; BOTTOM is relied on by
	/// RectPosUtils.Combine.
	/// </summary>
	[Flags]
	public enum RectPos : uint
	{
		NONE = 0,
		LEFT = 1 << 0,
		TOP = 1 << 1,
		RIGHT = 1 << 2,
		BOTTOM = 1 << 3,
		TOP_LEFT = 1 << 4,
		TOP_RIGHT = 1 << 5,
		BOTTOM_RIGHT = 1 << 6,
		BOTTOM_LEFT = 1 << 7
	}

	/// <summary>
	/// The axes a resize handle may change.
	/// </summary>
	[Flags]
	public enum ResizeDir
	{
		HORIZONTAL = 1,
		VERTICAL = 2,
		BOTH = HORIZONTAL | VERTICAL
	}

	/// <summary>
	/// The axis a dragged panel is held to: VERTICAL moves it only up and down, HORIZONTAL only
	/// sideways, NONE both ways.
	/// </summary>
	public enum DragConstrain
	{
		NONE,
		HORIZONTAL,
		VERTICAL
	}
}
