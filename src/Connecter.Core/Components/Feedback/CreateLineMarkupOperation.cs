/*
 * Builds a straight line markup from a left-button drag. The press creates a line with both ends
 * at the press point, moves with the button held go to its UpdateOnDrawing, and the release raises
 * MarkupCreated. The line stays held until CreateOperationFinished clears it or a new press
 * replaces it; with nothing held, moves and releases return at once.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateLineMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup; }
		}

		public MarkupType MarkupType {
			get { return MarkupType.Line; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			mCurrentMarkup = new LineMarkup(
				markupSettings.LineWidth,
				markupSettings.LineColor,
				point,
				point
			);
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) {
			if (mCurrentMarkup == null)
				return;
			if (mouseLeftButtonState == MouseButtonState.Released)
				return;

			mCurrentMarkup.UpdateOnDrawing(startPoint, currentPoint, zoom, drawingMode, drawingBounds);
		}

		public void MouseLeftButtonUp() {
			if (mCurrentMarkup == null)
				return;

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

		private LineMarkup mCurrentMarkup = null;
	}
}
