/*
 * Contract for a markup resizer: drawing at a zoom factor, point containment and drag handle
 * hit-testing.
 */
namespace Connecter.Components.Feedback
{
	public interface IResizer
	{
		VisualMarkup Markup { get; }

		void Draw(System.Windows.Media.DrawingContext drawingContext, double zoom);

		bool Contains(System.Windows.Point point);

		DragHandleAnchor HitTestDragHandle(System.Windows.Point point, double zoom);
	}
}
