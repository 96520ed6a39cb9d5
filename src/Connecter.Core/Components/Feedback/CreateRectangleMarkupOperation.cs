/*
 * Builds a rectangle markup from a left-button drag. The press creates a rectangle with both
 * corners at the press point, using the settings' line width, line color and fill color. Moves
 * with the button held go to its UpdateOnDrawing, and the release raises MarkupCreated with it.
 * The rectangle stays held until CreateOperationFinished clears it or a press replaces it; with
 * none held, moves and releases do nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateRectangleMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup;  }
		}

		public MarkupType MarkupType {
			get { return MarkupType.Rectangle; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			mCurrentMarkup = new RectangleMarkup(
				markupSettings.LineWidth,
				markupSettings.LineColor,
				markupSettings.FillColor,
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

		private RectangleMarkup mCurrentMarkup = null;
	}
}
