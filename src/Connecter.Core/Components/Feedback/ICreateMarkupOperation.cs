/*
 * Creates a markup from mouse input. MouseLeftButtonDown takes the settings and the first point,
 * and MouseMove passes the start and current points with zoom, drawing mode, bounds and button
 * state. The button-up and double-click calls follow. CurrentMarkup and the MarkupCreated event
 * expose the result.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Components.Feedback
{
    public interface ICreateMarkupOperation
    {
        VisualMarkup CurrentMarkup
        {
            get;
        }

        MarkupType MarkupType
        {
            get;
        }

        event MarkupCreatedEventHandler MarkupCreated;

        void MouseLeftButtonDown(DrawMarkupSettings markupSettings, Point point);

        void MouseMove(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds, MouseButtonState mouseLeftButtonState);

        void MouseLeftButtonUp();

        void MouseRightButtonUp();

        void MouseDoubleClick();

        void CreateOperationFinished();
    }
}
