/*
 * Holds one drag handle per anchor, keyed by anchor, and decides which anchor a point grabs.
 * HitTest first checks the handles themselves. When there are more than two handles, it then
 * treats a band along each side of the box as grabbing that side's middle handle. The owning
 * bounding box sets the handle positions; this class only reads them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Connecter.Components.Feedback
{
    public class DragHandleCollection : IEnumerable<DragHandle>
    {
        private readonly IDictionary<DragHandleAnchor, DragHandle> mItems; 

        public DragHandleCollection(IEnumerable<DragHandleAnchor> dragHandleAnchors)
        {
            mItems = new Dictionary<DragHandleAnchor, DragHandle>();
            foreach (var dragHandleAnchor in dragHandleAnchors)
            {
                // Add throws ArgumentException on a duplicate anchor, so each anchor appears once.
                mItems.Add(dragHandleAnchor, new DragHandle(dragHandleAnchor));
            }
        }

        public int Count => mItems.Count;

        /// <summary>
        /// Throws KeyNotFoundException for an anchor that was not added; GetByAnchor returns null
        /// instead.
        /// </summary>
        public DragHandle this[DragHandleAnchor index] => mItems[index];

        public DragHandleAnchor HitTest(Point point, double zoom, int currentMarkerWidth)
        {
            var result = HitTestAllHandles(point, zoom);
            if (result != DragHandleAnchor.None)
            {
                return result;
            }
            
            // Hot zone testing only for tall bounding boxes
            if (mItems.Count > 2)
            {
                // Calculate the minimal hot zone size. When markers are too small we have to enlarge hot zone.
                const int minHotZoneSize = 8;
                // A line width of 3 gives an 8-unit band and a width of 12 gives 12. The width is
                // passed without scaling by zoom.
                var hotZoneWidth = System.Math.Max(minHotZoneSize, currentMarkerWidth);

                // With more than two handles, the collection must include all four corners and the
                // four side midpoints, because these lookups are dereferenced.
                var topLeft = GetByAnchor(DragHandleAnchor.TopLeft);
                var topRight = GetByAnchor(DragHandleAnchor.TopRight);
                // Sides are tried top, right, bottom, left. Near a corner but outside its handle,
                // a point lying in two bands returns the middle anchor of the side tried first.
                if (DrawingControlUtility.IsPointContainedInLine(topLeft.Position, topRight.Position, hotZoneWidth, point))
                {
                    return GetByAnchor(DragHandleAnchor.TopCenter).Anchor;
                }

                var bottomRight = GetByAnchor(DragHandleAnchor.BottomRight);
                if (DrawingControlUtility.IsPointContainedInLine(topRight.Position, bottomRight.Position, hotZoneWidth, point))
                {
                    return GetByAnchor(DragHandleAnchor.MiddleRight).Anchor;
                }

                var bottomLeft = GetByAnchor(DragHandleAnchor.BottomLeft);
                if (DrawingControlUtility.IsPointContainedInLine(bottomLeft.Position, bottomRight.Position, hotZoneWidth, point))
                {
                    return GetByAnchor(DragHandleAnchor.BottomCenter).Anchor;
                }

                if (DrawingControlUtility.IsPointContainedInLine(topLeft.Position, bottomLeft.Position, hotZoneWidth, point))
                {
                    return GetByAnchor(DragHandleAnchor.MiddleLeft).Anchor;
                }
            }

            return DragHandleAnchor.None;
        }

        public DragHandle GetByAnchor(DragHandleAnchor anchor)
        {
            DragHandle handle = null;
            mItems.TryGetValue(anchor, out handle);
            return handle;
        }

        private DragHandleAnchor HitTestAllHandles(Point point, double zoom)
        {
            var result = DragHandleAnchor.None;
            
            // Test drag handle hit
            foreach (var dragHandle in this)
            {
                // Hidden handles are skipped. When handles overlap, the first hit in the
                // dictionary's enumeration order wins.
                if (dragHandle.Visible && dragHandle.Contains(point, zoom))
                {
                    result = dragHandle.Anchor;
                    break;
                }
            }
            return result;
        }

        public IEnumerator<DragHandle> GetEnumerator()
        {
            return mItems.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
