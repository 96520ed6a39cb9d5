/*
 * Builds an ellipse markup from a left-button drag. The press creates an ellipse at the press
 * point from the settings' line width, line color and fill color. Moves with the button held
 * reshape it through UpdateOnDrawing, and the release raises MarkupCreated with it. Moves with the
 * button up do nothing, and so does any move or release after CreateOperationFinished has cleared
 * the ellipse.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateEllipseMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup; }
		}

		public MarkupType MarkupType {
			get { return MarkupType.Ellipse; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			mCurrentMarkup = new EllipseMarkup(
				markupSettings.LineWidth,
				markupSettings.LineColor,
				markupSettings.FillColor,
				point,
				1,
				1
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

		private EllipseMarkup mCurrentMarkup = null;
	}
}
