/*
 * Builds a free-form stroke from a left-button drag. The press starts a FreeFormMarkup whose point
 * list holds only the press point. Each move made with the button held is passed to the markup's
 * UpdateOnDrawing, and the release raises MarkupCreated with the stroke. CreateOperationFinished
 * drops the stroke, after which moves and releases do nothing until the next press.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateFreeFormMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return mCurrentMarkup; }
		}

		public MarkupType MarkupType {
			get { return MarkupType.FreeForm; }
		}

		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			var points = new List<Point> { point };

			mCurrentMarkup = new FreeFormMarkup(
				markupSettings.LineWidth,
				markupSettings.LineColor,
				points
			);
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) {
			if (mCurrentMarkup == null)
				return;
			// A move with the button released is skipped, so hovering never reaches the stroke's
			// UpdateOnDrawing.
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

		private FreeFormMarkup mCurrentMarkup = null;
	}
}
