/*
 * Builds an arrow markup from a left-button drag. A press creates an arrow with both ends at the
 * press point. Each move made while the button is held passes the drag to the arrow's
 * UpdateOnDrawing, and the release raises MarkupCreated with that arrow. The arrow is kept until
 * CreateOperationFinished clears it or the next press replaces it.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateArrowMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup;  }
		}

		public MarkupType MarkupType {
			get { return MarkupType.Arrow; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			mCurrentMarkup = new ArrowMarkup(
				markupSettings.LineWidth,
				markupSettings.LineColor,
				point,
				point
			);
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) {
			if (mCurrentMarkup == null)
				return;
			// Moves with the button up are ignored, so hovering after the release leaves the arrow
			// unchanged.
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

		private ArrowMarkup mCurrentMarkup = null;
	}
}
