namespace sybelio.Presentation.WPF.Controls
{
	using System.Windows;

	/// <summary>
	/// What DragEventArgs and DragRoutedEventArgs both carry.
	/// </summary>
	public interface IDragEventArgs
	{
		Point Position { get; set; }
		double HorizontalChange { get; set; }
		double VerticalChange { get; set; }
	}

	public delegate void DragEventHandler(object sender, DragEventArgs e);

	/// <summary>
	/// An element the user moves by dragging.
	/// </summary>
	public interface IDraggable
	{
		event DragEventHandler DragStarted;
		event DragEventHandler DragEnded;
		event DragEventHandler Dragged;

		bool IsDragged { get; }

		void UpdatePosition(double x, double y);
	}
}
