/*
 * Plain EventArgs carrying a drag's position and its horizontal and vertical change through
 * IDragEventArgs; the two-argument constructor sets only the changes and leaves Position at its
 * default point.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows;

	public class DragEventArgs : EventArgs, IDragEventArgs
	{
		#region public members

		public Point Position { get; set; }
		public double HorizontalChange { get; set; }
		public double VerticalChange { get; set; }

		#endregion

		#region constructors
		public DragEventArgs()
			: base()
        {
        }

		public DragEventArgs(double _horizontalChange, double _verticalChange)
		{
			HorizontalChange = _horizontalChange;
			VerticalChange = _verticalChange;
		}

		#endregion
	}
}
