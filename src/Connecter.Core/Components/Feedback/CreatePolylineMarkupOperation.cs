/*
 * Builds a polyline from separate clicks rather than a drag. The first press creates it at the
 * press point; each later press calls AddPoint and raises MarkupCreated if that closed the shape.
 * Moves reach UpdateOnDrawing only while the button is up. A right-button release removes the last
 * point and finishes, and a double click adds a point, closes the polyline and finishes.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreatePolylineMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup { get { return mCurrentMarkup; } }
		public MarkupType MarkupType { get { return MarkupType.Polyline; } }

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			if (mCurrentMarkup == null) {
				mCurrentMarkup = new PolylineMarkup(markupSettings.LineWidth, markupSettings.LineColor, markupSettings.FillColor, point);
			} else {
				mCurrentMarkup.AddPoint();
				if (mCurrentMarkup.IsClosed)
					RaiseMarkupCreated();
			}
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) {
			if (mCurrentMarkup == null)
				return;
			if (mouseLeftButtonState == MouseButtonState.Pressed)
				return;

			mCurrentMarkup.UpdateOnDrawing(startPoint, currentPoint, zoom, drawingMode, drawingBounds);
		}

		public void MouseLeftButtonUp() { }

		public void MouseRightButtonUp() {
			if (mCurrentMarkup == null)
				return;

			mCurrentMarkup.Points.RemoveLast();
			RaiseMarkupCreated();
		}

		public void MouseDoubleClick() {
			if (mCurrentMarkup == null)
				return;

			mCurrentMarkup.AddPoint();
			mCurrentMarkup.ClosePolyline();
			RaiseMarkupCreated();
		}

		/// <summary>
		/// Must follow MarkupCreated: until the field is cleared, the next press adds a point to
		/// the polyline already announced instead of starting a new one.
		/// </summary>
		public void CreateOperationFinished() {
			mCurrentMarkup = null;
		}

		private void RaiseMarkupCreated() {
			if (MarkupCreated == null)
				return;

			MarkupCreated(this, new MarkupCreatedEventArgs(CurrentMarkup));
		}

		private PolylineMarkup mCurrentMarkup = null;
	}
}
