/*
 * Serves MarkupType.None: every mouse call and CreateOperationFinished do nothing, and
 * CurrentMarkup is always null.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback {
	public class CreateNullMarkupOperation : ICreateMarkupOperation {
		public VisualMarkup CurrentMarkup {
			get { return null; }
		}

		public MarkupType MarkupType {
			get { return MarkupType.None; }
		}

		/// <summary>
		/// Declared for the interface but never raised, so handlers attached here never run.
		/// </summary>
		public event MarkupCreatedEventHandler MarkupCreated;

		public void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point) {
			// ignored
		}

		public void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState) {
			// ignored
		}

		public void MouseLeftButtonUp() {
			// ignored
		}

		public void MouseRightButtonUp() { 
			// ignored
		}

		public void MouseDoubleClick() {
			// ignored
		}

		public void CreateOperationFinished() {
			// ignored
		}
	}
}
