/*
 * Computes an axis-aligned rectangle around a rectangle, ellipse, free-form or polyline markup and
 * keeps eight resize handles on its corners and side midpoints. The constructor builds the handle
 * collection and computes the bounds once. Draw recomputes both from the markup's current geometry
 * before drawing the handles, so changes to the markup show up on the next frame. Contains and
 * HitTestDragHandle read the bounds and handle positions left by the last computation, so they lag
 * the markup until the next Draw. Hit testing is delegated to the handle collection, and the
 * markup's current line width can widen the side hot zones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    public class BoundingBox : IResizer
    {
        private readonly Pen mBoundingBoxPen = new Pen
        {
            Thickness = 2,
            Brush = StringUtil.ToSolidColorBrush("#1a73e8"),
            DashStyle = DashStyles.Dot
        };

        /// <summary>
        /// Last computed bounds in markup coordinates. Only the Create methods write it; Contains
        /// and PositionDragHandles read it.
        /// </summary>
        private Rect mBounds;

        public VisualMarkup Markup { get; private set; }

        public DragHandleCollection DragHandles { get; private set; }

        public BoundingBox(VisualMarkup markup)
        {
            Markup = markup;

            // All eight anchors must be present. PositionDragHandles indexes each of them, and the
            // indexer throws for a missing key. The collection's side hot-zone test also looks up
            // the four corners and four midpoints.
            var dragHandleAnchors = new List<DragHandleAnchor>
            {
                DragHandleAnchor.TopLeft,
                DragHandleAnchor.TopCenter,
                DragHandleAnchor.TopRight,
                DragHandleAnchor.MiddleLeft,
                DragHandleAnchor.MiddleRight,
                DragHandleAnchor.BottomLeft,
                DragHandleAnchor.BottomCenter,
                DragHandleAnchor.BottomRight
            };

            DragHandles = new DragHandleCollection(dragHandleAnchors);

            // Computing the bounds here lets Contains and hit testing work before the first Draw.
            CreateBoundingBox();
        }

        public void Draw(DrawingContext drawingContext, double zoom)
        {
            // The bounds are rebuilt on every draw instead of cached, so a markup moved or
            // reshaped since the last frame gets its handles in the right place.
            CreateBoundingBox();
            DrawBoundingBox(drawingContext, zoom);
        }

        public bool Contains(Point point)
        {
            return mBounds.Contains(point);
        }

        public DragHandleAnchor HitTestDragHandle(Point point, double zoom)
        {
            // The markup's line width lets a thick stroke widen the side hot zones; the band is
            // never narrower than 8.
            return DragHandles.HitTest(point, zoom, Markup.GetCurrentLineWidth());
        }

        private void CreateBoundingBox()
        {
            // Each case casts Markup to its concrete class, which throws InvalidCastException if
            // Type and the class disagree. A type with no case leaves mBounds and the handle
            // positions unchanged, which means their defaults at construction.
            switch (Markup.Type)
            {
                case MarkupType.FreeForm:
                    CreateFreeFormBoundingBox();
                    break;

                case MarkupType.Ellipse:
                    CreateEllipseBoundingBox();
                    break;

                case MarkupType.Rectangle:
                    CreateRectangleBindingBox();
                    break;

                case MarkupType.Polyline:
                    CreatePolylineBoundingBox();
                    break;
            }
        }

        private void CreateRectangleBindingBox()
        {
            var rectangleMarkup = (RectangleMarkup) Markup;
            // Start (30,20) and end (10,50) give x 10, y 20, width 20 and height 30, so the
            // rectangle may be dragged out in any direction.
            double x = Math.Min(rectangleMarkup.StartPoint.X, rectangleMarkup.EndPoint.X);
            double y = Math.Min(rectangleMarkup.StartPoint.Y, rectangleMarkup.EndPoint.Y);
            double width = Math.Max(rectangleMarkup.StartPoint.X, rectangleMarkup.EndPoint.X) - Math.Min(rectangleMarkup.StartPoint.X, rectangleMarkup.EndPoint.X);
            double height = Math.Max(rectangleMarkup.StartPoint.Y, rectangleMarkup.EndPoint.Y) - Math.Min(rectangleMarkup.StartPoint.Y, rectangleMarkup.EndPoint.Y);
            mBounds = new Rect(x, y, width, height);
            PositionDragHandles();
        }

        private void CreateEllipseBoundingBox()
        {
            var ellipseMarkup = (EllipseMarkup) Markup;
            // Center (50,40) with radii 20 and 10 gives the rect (30,30,40,20).
            double x = ellipseMarkup.Center.X - ellipseMarkup.RadiusX;
            double y = ellipseMarkup.Center.Y - ellipseMarkup.RadiusY;
            double width = ellipseMarkup.RadiusX*2;
            double height = ellipseMarkup.RadiusY*2;
            mBounds = new Rect(x, y, width, height);
            PositionDragHandles();
        }

        private void CreateFreeFormBoundingBox()
        {
            var freeFormMarkup = (FreeFormMarkup) Markup;
            // Min and Max throw on an empty point list, so a free-form markup needs at least one
            // point. A single point gives a zero-size box.
            double x = freeFormMarkup.Points.Min(p => p.X);
            double y = freeFormMarkup.Points.Min(p => p.Y);
            double width = freeFormMarkup.Points.Max(p => p.X) - x;
            double height = freeFormMarkup.Points.Max(p => p.Y) - y;
            mBounds = new Rect(x, y, width, height);
            PositionDragHandles();
        }

        private void CreatePolylineBoundingBox()
        {
            var polylineMarkup = (PolylineMarkup) Markup;
            // Same extents calculation as the free-form case, with the same need for a non-empty
            // point list.
            double x = polylineMarkup.Points.Min(p => p.X);
            double y = polylineMarkup.Points.Min(p => p.Y);
            double width = polylineMarkup.Points.Max(p => p.X) - x;
            double height = polylineMarkup.Points.Max(p => p.Y) - y;
            mBounds = new Rect(x, y, width, height);
            PositionDragHandles();
        }

        private void PositionDragHandles()
        {
            // For bounds (10,20,20,30), TopCenter lands at (20,20), MiddleRight at (30,35) and
            // BottomRight at (30,50).
            double middleWidth = mBounds.Width/2;
            double middleHeight = mBounds.Height/2;
            DragHandles[DragHandleAnchor.TopLeft].Position = new Point(mBounds.Left, mBounds.Top);
            DragHandles[DragHandleAnchor.TopCenter].Position = new Point(mBounds.Left + middleWidth, mBounds.Top);
            DragHandles[DragHandleAnchor.TopRight].Position = new Point(mBounds.Left + mBounds.Width, mBounds.Top);
            DragHandles[DragHandleAnchor.MiddleLeft].Position = new Point(mBounds.Left, mBounds.Top + middleHeight);
            DragHandles[DragHandleAnchor.MiddleRight].Position = new Point(mBounds.Left + mBounds.Width, mBounds.Top + middleHeight);
            DragHandles[DragHandleAnchor.BottomLeft].Position = new Point(mBounds.Left, mBounds.Top + mBounds.Height);
            DragHandles[DragHandleAnchor.BottomCenter].Position = new Point(mBounds.Left + middleWidth, mBounds.Top + mBounds.Height);
            DragHandles[DragHandleAnchor.BottomRight].Position = new Point(mBounds.Left + mBounds.Width, mBounds.Top + mBounds.Height);
        }

        private void DrawBoundingBox(DrawingContext drawingContext, double zoom)
        {
            // Only the handles are drawn, and each one sizes itself for the current zoom.
            foreach (DragHandle dragHandle in DragHandles)
            {
                dragHandle.Draw(drawingContext, zoom);
            }
        }
    }
}
