/*
 * Holds geometry helpers on a bounding Rect, in screen coordinates where Y grows downward. They
 * shrink drag offsets so a point stays inside the rect. They snap a dragged point to one of eight
 * directions in 45° steps and pull it back to where its line crosses a rect edge. They also shrink
 * the half sizes of a shape centred on a point, keeping its proportions, when one side crosses an
 * edge. The FindNearest*Point methods pass a running shortest distance by ref, so the second edge
 * test replaces the result only with a closer crossing.
 */
using System;
using System.Windows;

namespace Connecter.Components.Feedback
{
	public static class RectExtensions
	{
		/// <summary>
		/// Limits a shift added to X so it ends on Right at most; for example Right 100, X 90 and
		/// offset 20 give 10.
		/// </summary>
		private static double ClipOffsetToRight(this Rect rect, Point point, double offset)
		{
			double rectRight = rect.Right;
			if (point.X + offset > rectRight)
			{
				return rectRight - point.X;
			}
			return offset;
		}
		private static double ClipOffsetToBottom(this Rect rect, Point point, double offsetY)
		{
			double rectBottom = rect.Bottom;
			if (point.Y + offsetY > rectBottom)
			{
				return rectBottom - point.Y;
			}
			return offsetY;
		}
		/// <summary>
		/// The offset is subtracted here; if X minus offset passes Left, the result is point.X
		/// itself, which is the distance to Left only when Left is 0. For example X 10 and offset
		/// 30 give 10.
		/// </summary>
		private static double ClipOffsetToLeft(this Rect rect, Point point, double offsetX)
		{
			double rectLeft = rect.Left;
			if (point.X - offsetX < rectLeft)
			{
				return point.X;
			}
			return offsetX;
		}
		/// <summary>
		/// Works like ClipOffsetToLeft on the Y axis, returning point.Y when the top edge is
		/// passed.
		/// </summary>
		private static double ClipOffsetToTop(this Rect rect, Point point, double offsetY)
		{
			double rectTop = rect.Top;
			if (point.Y - offsetY < rectTop)
			{
				return point.Y;
			}
			return offsetY;
		}

		/// <summary>
		/// Each offset is point minus handledPoint, capped at the point's own coordinate and then
		/// by the right and bottom edges; point (50,40), handledPoint (20,10) and Right 100 give
		/// offsetX = min(30, 50) = 30, and 50 + 30 stays within 100.
		/// </summary>
		public static void ClipOffsetsToTopLeftAndBottomRight(this Rect rect, Point point, Point handledPoint, out double offsetX, out double offsetY)
		{
			offsetX = Math.Min(point.X - handledPoint.X, point.X);
			offsetY = Math.Min(point.Y - handledPoint.Y, point.Y);
			offsetX = rect.ClipOffsetToRight(point, offsetX);
			offsetY = rect.ClipOffsetToBottom(point, offsetY);
		}
		/// <summary>
		/// X uses handledPoint minus point, capped at the room to Right, then clipped against the
		/// left edge; Y is treated as in ClipOffsetsToTopLeftAndBottomRight.
		/// </summary>
		public static void ClipOffsetsToTopRightAndBottomLeft(this Rect rect, Point point, Point handledPoint, out double offsetX, out double offsetY)
		{
			offsetX = Math.Min(handledPoint.X - point.X, rect.Right - point.X);
			offsetY = Math.Min(point.Y - handledPoint.Y, point.Y);
			offsetX = rect.ClipOffsetToLeft(point, offsetX);
			offsetY = rect.ClipOffsetToBottom(point, offsetY);
		}
		/// <summary>
		/// Mirrors ClipOffsetsToTopRightAndBottomLeft: X as in the top-left case, and Y from
		/// handledPoint minus point, capped at the room to Bottom and then clipped at the top edge.
		/// </summary>
		public static void ClipOffsetsToBottomLeftAndTopRight(this Rect rect, Point point, Point handledPoint, out double offsetX, out double offsetY)
		{
			offsetX = Math.Min(point.X - handledPoint.X, point.X);
			offsetY = Math.Min(handledPoint.Y - point.Y, rect.Bottom - point.Y);
			offsetX = rect.ClipOffsetToRight(point, offsetX);
			offsetY = rect.ClipOffsetToTop(point, offsetY);
		}
		/// <summary>
		/// Both axes use handledPoint minus point, capped at the room to Right and Bottom, then
		/// clipped against the left and top edges.
		/// </summary>
		public static void ClipOffsetsToBottomRightAndTopLeft(this Rect rect, Point point, Point handledPoint, out double offsetX, out double offsetY)
		{
			offsetX = Math.Min(handledPoint.X - point.X, rect.Right - point.X);
			offsetY = Math.Min(handledPoint.Y - point.Y, rect.Bottom - point.Y);
			offsetX = rect.ClipOffsetToLeft(point, offsetX);
			offsetY = rect.ClipOffsetToTop(point, offsetY);
		}

		/// <summary>
		/// The single value from EqualizeWithCentralization goes through all four edge clips in
		/// turn, so the same offset is tested on every side of point.
		/// </summary>
		public static double ClipOffsetToEdgesWithCenteredEqualization(this Rect rect, Point point, Point handledPoint)
		{
			double offsetAlongEqualization = DrawingControlUtility.EqualizeWithCentralization(point, handledPoint);
			offsetAlongEqualization = rect.ClipOffsetToLeft(point, offsetAlongEqualization);
			offsetAlongEqualization = rect.ClipOffsetToTop(point, offsetAlongEqualization);
			offsetAlongEqualization = rect.ClipOffsetToRight(point, offsetAlongEqualization);
			offsetAlongEqualization = rect.ClipOffsetToBottom(point, offsetAlongEqualization);
			return offsetAlongEqualization;
		}

		/// <summary>
		/// Snaps to a horizontal line to the right: Y comes from point, and X is capped at
		/// rect.Width, which is the right edge only when Left is 0.
		/// </summary>
		public static Point ClampTo0Degrees(this Rect rect, Point handledPoint, Point point)
		{
			handledPoint.Y = point.Y;
			handledPoint.X = Math.Min(handledPoint.X, rect.Width);
			return handledPoint;
		}
		/// <summary>
		/// For the up-right diagonal, the shorter of the two axis distances sets the other axis.
		/// Point (0,100) and handledPoint (30,40) give |dx| 30 &lt; |dy| 60, so Y becomes 100 - 30
		/// = 70 and the result is (30,70). The result is then pulled back to where the line crosses
		/// the top or right edge.
		/// </summary>
		public static Point ClampTo45Degrees(this Rect rect, Point handledPoint, Point point)
		{
			if (Math.Abs(point.X - handledPoint.X) < Math.Abs(point.Y - handledPoint.Y))
			{
				handledPoint.Y = point.Y - Math.Abs(point.X - handledPoint.X);
			}
			else
			{
				handledPoint.X = point.X + Math.Abs(point.Y - handledPoint.Y);
			}
			handledPoint = rect.FindNearestTopRightPoint(handledPoint, point);
			return handledPoint;
		}
		/// <summary>
		/// Snaps straight up (smaller Y) and keeps Y no higher than Top.
		/// </summary>
		public static Point ClampTo90Degrees(this Rect rect, Point handledPoint, Point point)
		{
			handledPoint.X = point.X;
			handledPoint.Y = Math.Max(handledPoint.Y, rect.Top);
			return handledPoint;
		}
		/// <summary>
		/// Same method as the 45° case, but X moves left and the crossing is looked for on the top
		/// or left edge.
		/// </summary>
		public static Point ClampTo135Degrees(this Rect rect, Point handledPoint, Point point)
		{
			if (Math.Abs(point.X - handledPoint.X) < Math.Abs(point.Y - handledPoint.Y))
			{
				handledPoint.Y = point.Y - Math.Abs(point.X - handledPoint.X);
			}
			else
			{
				handledPoint.X = point.X - Math.Abs(point.Y - handledPoint.Y);
			}
			handledPoint = rect.FindNearestTopLeftPoint(handledPoint, point);
			return handledPoint;
		}
		/// <summary>
		/// Snaps horizontally to the left and keeps X no lower than Left.
		/// </summary>
		public static Point ClampTo180Degrees(this Rect rect, Point handledPoint, Point point)
		{
			handledPoint.Y = point.Y;
			handledPoint.X = Math.Max(handledPoint.X, rect.Left);
			return handledPoint;
		}
		/// <summary>
		/// Same method as the 45° case, but Y moves down and X moves left, with the bottom and left
		/// edges as limits.
		/// </summary>
		public static Point ClampTo225Degrees(this Rect rect, Point handledPoint, Point point)
		{
			if (Math.Abs(point.X - handledPoint.X) < Math.Abs(point.Y - handledPoint.Y))
			{
				handledPoint.Y = point.Y + Math.Abs(point.X - handledPoint.X);
			}
			else
			{
				handledPoint.X = point.X - Math.Abs(point.Y - handledPoint.Y);
			}
			handledPoint = rect.FindNearestBottomLeftPoint(handledPoint, point);
			return handledPoint;
		}
		/// <summary>
		/// Snaps straight down and caps Y at rect.Height, which is the bottom edge only when Top is
		/// 0.
		/// </summary>
		public static Point ClampTo270Degrees(this Rect rect, Point handledPoint, Point point)
		{
			handledPoint.X = point.X;
			handledPoint.Y = Math.Min(handledPoint.Y, rect.Height);
			return handledPoint;
		}
		/// <summary>
		/// Same method as the 45° case, but Y moves down and X moves right, with the bottom and
		/// right edges as limits.
		/// </summary>
		public static Point ClampTo315Degrees(this Rect rect, Point handledPoint, Point point)
		{
			if (Math.Abs(point.X - handledPoint.X) < Math.Abs(point.Y - handledPoint.Y))
			{
				handledPoint.Y = point.Y + Math.Abs(point.X - handledPoint.X);
			}
			else
			{
				handledPoint.X = point.X + Math.Abs(point.Y - handledPoint.Y);
			}
			handledPoint = rect.FindNearestBottomRightPoint(handledPoint, point);
			return handledPoint;
		}

		/// <summary>
		/// The search starts from the distance between point and handledPoint, so an edge crossing
		/// replaces handledPoint only if it is closer, that is, only when the line leaves the rect.
		/// These private helpers take (handledPoint, point) but pass the arguments on as (point,
		/// handledPoint).
		/// </summary>
		private static Point FindNearestTopLeftPoint(this Rect rect, Point handledPoint, Point point)
		{
			double handledPointDistance = DrawingControlUtility.LineLength(point, handledPoint);
			handledPoint = rect.FindNearestTopPoint(point, handledPoint, ref handledPointDistance);
			handledPoint = rect.FindNearestLeftPoint(point, handledPoint, ref handledPointDistance);
			return handledPoint;
		}
		private static Point FindNearestTopRightPoint(this Rect rect, Point handledPoint, Point point)
		{
			double handledPointDistance = DrawingControlUtility.LineLength(point, handledPoint);
			handledPoint = rect.FindNearestTopPoint(point, handledPoint, ref handledPointDistance);
			handledPoint = rect.FindNearestRightPoint(point, handledPoint, ref handledPointDistance);
			return handledPoint;
		}
		private static Point FindNearestBottomLeftPoint(this Rect rect, Point handledPoint, Point point)
		{
			double handledPointDistance = DrawingControlUtility.LineLength(point, handledPoint);
			handledPoint = rect.FindNearestBottomPoint(point, handledPoint, ref handledPointDistance);
			handledPoint = rect.FindNearestLeftPoint(point, handledPoint, ref handledPointDistance);
			return handledPoint;
		}
		private static Point FindNearestBottomRightPoint(this Rect rect, Point handledPoint, Point point)
		{
			double handledPointDistance = DrawingControlUtility.LineLength(point, handledPoint);
			handledPoint = rect.FindNearestBottomPoint(point, handledPoint, ref handledPointDistance);
			handledPoint = rect.FindNearestRightPoint(point, handledPoint, ref handledPointDistance);
			return handledPoint;
		}

		/// <summary>
		/// Intersects the line from point to handledPoint with the left edge; a crossing closer
		/// than shortestDistance becomes the result and lowers shortestDistance, otherwise
		/// handledPoint is returned unchanged.
		/// </summary>
		public static Point FindNearestLeftPoint(this Rect rect, Point point, Point handledPoint, ref double shortestDistance)
		{
			LineIntersectResult lineIntersectResult = DrawingControlUtility.CheckLinesIntersect(point, handledPoint, rect.TopLeft, rect.BottomLeft);
			if (lineIntersectResult.IsIntersect)
			{
				double intersectContrainPointDistance = DrawingControlUtility.LineLength(point, lineIntersectResult.IntersectPoint);
				if (intersectContrainPointDistance < shortestDistance)
				{
					shortestDistance = intersectContrainPointDistance;
					handledPoint = lineIntersectResult.IntersectPoint;
				}
			}
			return handledPoint;
		}
		public static Point FindNearestRightPoint(this Rect rect, Point point, Point handledPoint, ref double shortestDistance)
		{
			LineIntersectResult lineIntersectResult = DrawingControlUtility.CheckLinesIntersect(point, handledPoint, rect.TopRight, rect.BottomRight);
			if (lineIntersectResult.IsIntersect)
			{
				double intersectContrainPointDistance = DrawingControlUtility.LineLength(point, lineIntersectResult.IntersectPoint);
				if (intersectContrainPointDistance < shortestDistance)
				{
					shortestDistance = intersectContrainPointDistance;
					handledPoint = lineIntersectResult.IntersectPoint;
				}
			}
			return handledPoint;
		}
		public static Point FindNearestTopPoint(this Rect rect, Point point, Point handledPoint, ref double shortestDistance)
		{
			LineIntersectResult lineIntersectResult = DrawingControlUtility.CheckLinesIntersect(point, handledPoint, rect.TopLeft, rect.TopRight);
			if (lineIntersectResult.IsIntersect)
			{
				double intersectContrainPointDistance = DrawingControlUtility.LineLength(point, lineIntersectResult.IntersectPoint);
				if (intersectContrainPointDistance < shortestDistance)
				{
					shortestDistance = intersectContrainPointDistance;
					handledPoint = lineIntersectResult.IntersectPoint;
				}
			}
			return handledPoint;
		}
		public static Point FindNearestBottomPoint(this Rect rect, Point point, Point handledPoint, ref double shortestDistance)
		{
			LineIntersectResult lineIntersectResult = DrawingControlUtility.CheckLinesIntersect(point, handledPoint, rect.BottomLeft, rect.BottomRight);
			if (lineIntersectResult.IsIntersect)
			{
				double intersectContrainPointDistance = DrawingControlUtility.LineLength(point, lineIntersectResult.IntersectPoint);
				if (intersectContrainPointDistance < shortestDistance)
				{
					shortestDistance = intersectContrainPointDistance;
					handledPoint = lineIntersectResult.IntersectPoint;
				}
			}
			return handledPoint;
		}

		/// <summary>
		/// If the left side passes Left, the half width is cut to the distance from the centre to
		/// the edge, and the half height is scaled by the same ratio to the original halfWidth. For
		/// example, centre X 30, Left 0, halfWidth 50 and halfHeight 20 give 30, ratio 0.6 and
		/// height 12. A zero halfWidth makes the ratio divide by zero.
		/// </summary>
		public static void ClipHalfWidthHeighWithCentralizationToLeft(this Rect rect, Point center, double halfWidth, double halfHeight, ref double updatedHalfWidth, ref double updatedHalfHeight)
		{
			double rectLeft = rect.Left;
			if (center.X - updatedHalfWidth < rectLeft)
			{
				updatedHalfWidth = center.X - rectLeft;
				double ratio = updatedHalfWidth / halfWidth;
				updatedHalfHeight = halfHeight * ratio;
			}
		}
		/// <summary>
		/// Each clip tests the already updated half sizes, so the four can be chained; the ratio is
		/// still taken against the original halfHeight.
		/// </summary>
		public static void ClipHalfWidthHeightWithCentralizationToTop(this Rect rect, Point center, double halfWidth, double halfHeight, ref double updatedHalfWidth, ref double updatedHalfHeight)
		{
			double rectTop = rect.Top;
			if (center.Y - updatedHalfHeight < rectTop)
			{
				updatedHalfHeight = center.Y - rectTop;
				double ratio = updatedHalfHeight / halfHeight;
				updatedHalfWidth = halfWidth * ratio;
			}
		}
		public static void ClipHalfWidthHeighWithCentralizationToRight(this Rect rect, Point center, double halfWidth, double halfHeight, ref double updatedHalfWidth, ref double updatedHalfHeight)
		{
			var rectRight = rect.Right;
			if (center.X + updatedHalfWidth > rectRight)
			{
				updatedHalfWidth = rectRight - center.X;
				double ratio = updatedHalfWidth / halfWidth;
				updatedHalfHeight = halfHeight * ratio;
			}
		}
		public static void ClipHalfWidthHeightWithCentralizationToBottom(this Rect rect, Point center, double halfWidth, double halfHeight, ref double updatedHalfWidth, ref double updatedHalfHeight)
		{
			double rectBottom = rect.Bottom;
			if (center.Y + updatedHalfHeight > rectBottom)
			{
				updatedHalfHeight = rectBottom - center.Y;
				double ratio = updatedHalfHeight / halfHeight;
				updatedHalfWidth = halfWidth * ratio;
			}
		}
	}
}
