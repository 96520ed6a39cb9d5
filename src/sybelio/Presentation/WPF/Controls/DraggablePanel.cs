/*
 * A headered content control dragged by its template's PART_GripBar. Pressing captures the mouse
 * and records the grab point. Moving shifts Canvas.Left/Top by the mouse step along the axes
 * DragConstrain allows, and releasing ends capture. DragStarted, Dragged and DragEnded report
 * these stages with deltas measured from the grab point. Focus or a click raises the control above
 * earlier-raised instances through a z-index counter shared by all of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace sybelio.Presentation.WPF.Controls
{
	public class DraggablePanel : AnimatedHeaderedContentControl, IDraggable
	{
		#region Constants

		private const string mGripBarPartString = "PART_GripBar";

		#endregion

		#region Delegates

		public event DragEventHandler DragStarted;
		public event DragEventHandler DragEnded;

		public event DragEventHandler Dragged;

		public event EventHandler PanelFocused;

		#endregion

		#region Dependency properties
		public static readonly DependencyProperty IsDraggingEnabledProperty = DependencyProperty.Register("IsDraggingEnabled", typeof(Boolean), typeof(DraggablePanel), new PropertyMetadata(true));
		public Boolean IsDraggingEnabled
		{
			get { return (Boolean)GetValue(IsDraggingEnabledProperty); }
			set { SetValue(IsDraggingEnabledProperty, value); }
		}

		/// <summary>
		/// VERTICAL, the default, keeps X fixed; HORIZONTAL keeps Y fixed; any other value lets
		/// both change.
		/// </summary>
		public static readonly DependencyProperty DragConstrainProperty = DependencyProperty.Register("DragConstrain", typeof(DragConstrain), typeof(DraggablePanel), new UIPropertyMetadata(DragConstrain.VERTICAL));
		public DragConstrain DragConstrain
		{
			get { return (DragConstrain)GetValue(DragConstrainProperty); }
			set { SetValue(DragConstrainProperty, value); }
		}

		#endregion

		#region Instance variables

		private Boolean mIsDragged;
		/// <summary>
		/// Grab point in grip bar coordinates; the grip bar moves with the control, so the mouse
		/// position relative to it minus this point is the step since the last move.
		/// </summary>
		private Point mLastDragPosition;

		#endregion

		#region Instance properties

		public Boolean IsDragged
		{
			get { return mIsDragged; }
			private set { mIsDragged = value; }
		}

		#endregion

		#region Static variables

		/// <summary>
		/// Shared by every instance; each focus or click takes the next value, so the latest one
		/// draws on top.
		/// </summary>
		private static Int32 mCurrentZIndex = 1;

		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Without this part, the mouse cannot drag the control.
			FrameworkElement gripBarElement = GetTemplateChild(mGripBarPartString) as FrameworkElement;
			if (gripBarElement != null)
			{
				gripBarElement.MouseLeftButtonDown += GripBarElement_MouseLeftButtonDown;
				gripBarElement.MouseMove += GripBarElement_MouseMove;
				gripBarElement.MouseLeftButtonUp += GripBarElement_MouseLeftButtonUp;
			}
		}

		#region Instance methods

		public virtual void UpdatePosition(Double _x, Double _y)
		{
			Canvas.SetLeft(this, _x);
			Canvas.SetTop(this, _y);
		}

		#endregion

		#region Instance methods

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);

			Panel.SetZIndex(this, mCurrentZIndex++);
			if (PanelFocused != null)
			{
				PanelFocused(this, EventArgs.Empty);
			}
		}
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			Panel.SetZIndex(this, mCurrentZIndex++);
			if (PanelFocused != null)
			{
				PanelFocused(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Captures the mouse so move and release events keep reaching the grip bar after the
		/// pointer leaves it; DragStarted carries zero deltas.
		/// </summary>
		private void GripBarElement_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			(sender as FrameworkElement).CaptureMouse();

			IsDragged = true;
			mLastDragPosition = e.GetPosition(sender as UIElement);

			if (DragStarted != null)
			{
				DragStarted(this, new DragEventArgs(0.0, 0.0));
			}
		}
		private void GripBarElement_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
		{
			(sender as FrameworkElement).ReleaseMouseCapture();
			IsDragged = false;

			Point newPosition = e.GetPosition(sender as UIElement);

			if (DragEnded != null)
			{
				DragEnded(this, new DragEventArgs(newPosition.X - mLastDragPosition.X, newPosition.Y - mLastDragPosition.Y));
			}
		}
		private void GripBarElement_MouseMove(Object sender, MouseEventArgs e)
		{
			// Handle dragging
			if (IsDragged == false)
			{
				return;
			}

			Point newPosition = e.GetPosition(sender as UIElement);

			Double currentX = Canvas.GetLeft(this);
			Double currentY = Canvas.GetTop(this);

			Double newX = currentX;
			Double newY = currentY;

			if (DragConstrain != DragConstrain.VERTICAL)
			{
				newX = currentX + newPosition.X - mLastDragPosition.X;
			}
			if (DragConstrain != DragConstrain.HORIZONTAL)
			{
				newY = currentY + newPosition.Y - mLastDragPosition.Y;
			}

			// Steps that would not change the position are dropped, so Dragged fires only after a
			// real move.
			if (DoubleUtil.AreClose(currentX, newX) && DoubleUtil.AreClose(currentY, newY))
			{
				return;
			}

			UpdatePosition(newX, newY);

			if (Dragged != null)
			{
				// Reports the raw mouse step, including any axis that DragConstrain kept fixed.
				Dragged(this, new DragEventArgs(newPosition.X - mLastDragPosition.X, newPosition.Y - mLastDragPosition.Y));
			}
		}

		#endregion
	}

}
