/*
 * Places a square marker with a single click. The press creates it at the press point from the
 * settings' line and fill colors, with no line width. Mouse moves are ignored, so it cannot be
 * dragged to size, and the release raises MarkupCreated. The right button and double click do
 * nothing, and after CreateOperationFinished clears the marker, a release without a new press
 * raises nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateSquareMarkerMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup;  }
		}

		public MarkupType MarkupType {
			get { return MarkupType.SquareMarker; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			mCurrentMarkup = new SquareMarkerMarkup(markupSettings.LineColor, markupSettings.FillColor, point);
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) { }

		public void MouseLeftButtonUp() {
			if (mCurrentMarkup != null)
				RaiseMarkupCreated();
		}

		public void MouseRightButtonUp() { }

		public void MouseDoubleClick() { }

		public void CreateOperationFinished() {
			mCurrentMarkup = null;
		}

		private void RaiseMarkupCreated() {
			if (MarkupCreated == null)
				return;

			MarkupCreated(this, new MarkupCreatedEventArgs(CurrentMarkup));
		}

		private SquareMarkerMarkup mCurrentMarkup = null;
	}
}
