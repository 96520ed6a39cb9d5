/*
 * A draggable panel that resizes by moving one edge on each axis. BeginResize and EndResize
 * bracket a resize and raise ResizeStarted and ResizeEnded with null arguments. TryUpdateRect
 * works out the new bounds and hands them to Resizing subscribers, or, when there are none,
 * applies them itself through UpdateRect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace sybelio.Presentation.WPF.Controls
{
	public class ResizablePanel : DraggablePanel, IResizable
	{
		#region Events

		public event ResizeEventHander ResizeStarted;
		public event ResizeEventHander ResizeEnded;

		public event ResizeEventHander Resizing;
		
		#endregion

		#region Instance variables
		private Boolean mIsResized;
		#endregion

		#region Instance properties
		public Boolean IsResized
		{
			get { return mIsResized; }
			private set { mIsResized = value; }
		}
		#endregion

		#region Instance methods
		public void BeginResize()
		{
			IsResized = true;
			
			if (ResizeStarted != null)
			{
				ResizeStarted(this, null);
			}
		}
		public void EndResize()
		{
			IsResized = false;

			if (ResizeEnded != null)
			{
				ResizeEnded(this, null);
			}
		}
		/// <summary>
		/// Moves only the edge on the handle's side, and only if the new size stays strictly above
		/// the minimum. With left 100, width 200 and MinWidth 150, a left-handle WidthChange of 40
		/// gives left 140 and width 160. A change of 60 would leave width 140, so the left edge
		/// stays.
		/// </summary>
		public void TryUpdateRect(RectResingInfo _resizingInfo)
		{
			Double left = Canvas.GetLeft(this);
			Double right = left + this.ActualWidth;

			Double top = Canvas.GetTop(this);
			Double bottom = top + this.ActualHeight;

			if (_resizingInfo.IsWidthChanged())
			{
				if (_resizingInfo.IsResizingHandleOnLeftSide())
				{
					Double desiredLeft = left + _resizingInfo.WidthChange;
					if ((right - desiredLeft) > MinWidth)
					{
						left = desiredLeft;
					}
				}
				else
				{
					Double desiredRight = right + _resizingInfo.WidthChange;
					if ((desiredRight - left) > MinWidth)
					{
						right = desiredRight;
					}
				}
			}

			if (_resizingInfo.IsHeightChanged())
			{
				if (_resizingInfo.IsResizingHandleOnTopSide())
				{
					Double desiredTop = top + _resizingInfo.HeightChange;
					if ((bottom - desiredTop) > MinHeight)
					{
						top = desiredTop;
					}
				}
				else
				{
					Double desiredBottom = bottom + _resizingInfo.HeightChange;
					if ((desiredBottom - top) > MinHeight)
					{
						bottom = desiredBottom;
					}
				}
			}

			Rect desiredRect = new Rect(left, top, right-left, bottom-top);
			// A subscriber takes over applying the rect, so the panel resizes itself only when
			// nobody is listening.
			if (Resizing != null)
			{
				Resizing(this, new ResizeEventArgs() { ResizingInfo = _resizingInfo, DesiredRect = desiredRect });
			}
			else
			{
				UpdateRect(desiredRect);
			}
		}
		/// <summary>
		/// Sets the size first, then the Canvas position.
		/// </summary>
		public void UpdateRect(Rect _rect)
		{
			Width = _rect.Width;
			Height = _rect.Height;

			UpdatePosition(_rect.X, _rect.Y);
		}
		#endregion
	}

}
