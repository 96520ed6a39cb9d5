/*
 * Lays out DragDockPanel children as a right-aligned vertical stack ordered by each panel's Index,
 * and adjusts its own Width and Height to fit them with some slack. Panels are hooked up as they
 * become visual children. Their drag, resize, minimize, restore and MinWidth/MinHeight changes all
 * lead back to UpdatePanelLayout. Two fields hold the panel being dragged or resized between its
 * start and end events, and the move handlers need those start events to have come first. Width
 * changes are reported through the bubbling Resize routed event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using sybelio.Diagnostics;

namespace sybelio.Presentation.WPF.Controls
{
	public class DCPanelsCanvas : Canvas
	{
		/// <summary>
		/// Raised by UpdateWidth each time it changes Width, carrying a horizontal, left-handle
		/// resize info with the width delta.
		/// </summary>
		public static readonly RoutedEvent ResizeEvent = EventManager.RegisterRoutedEvent("Resize", RoutingStrategy.Bubble, typeof(ResizeRoutedEventHandler), typeof(DCPanelsCanvas));
		public event RoutedEventHandler Resize
		{
			add { AddHandler(ResizeEvent, value); }
			remove { RemoveHandler(ResizeEvent, value); }
		}

		/// <summary>
		/// Slack kept beyond the widest panel and below the stack when Width and Height are
		/// recomputed; see ValueBasedOnRange.
		/// </summary>
		private const double mWidthInAdvance = 30.0;
		private const double mHeightInAdvance = 30.0;
		/// <summary>
		/// Set by DragStarted and cleared by DragFinished; animated layouts skip this panel so it
		/// stays where the mouse put it.
		/// </summary>
		private DragDockPanel mDraggedPanel;
		/// <summary>
		/// Set between ResizeStarted and ResizeEnded; the resize handler applies the new rect to
		/// it, and PushPanelsLeft leaves it in place.
		/// </summary>
		private DragDockPanel mResizedPanel;


		public DCPanelsCanvas()
			: base()
		{
			// The first layout waits for Loaded; before that, child changes only hook up panels.
			Loaded += DCPanelsCanvas_Loaded;
		}
		private void DCPanelsCanvas_Loaded(object sender, RoutedEventArgs e)
		{
			Log.Debug("DCPanelsCanvas - Loaded, InternalChildren.Count - " + InternalChildren.Count);
			UpdatePanelLayout(false);
		}
		/// <summary>
		/// Hooks newly added DragDockPanels, detaches the min-size listeners of removed ones, and
		/// re-stacks only once the canvas is loaded.
		/// </summary>
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);

			DragDockPanel panelAdded = visualAdded as DragDockPanel;
			if (panelAdded != null)
			{
				PreparePanel(panelAdded);
			}

			DragDockPanel panelRemoved = visualRemoved as DragDockPanel;
			if (panelRemoved != null)
			{
				UnPreparePanel(panelRemoved);
			}

			if (IsLoaded)
			{
				UpdatePanelLayout(false);
			}
		}

		private void PreparePanel(DragDockPanel _panel)
		{
			_panel.DragStarted += DragDockPanel_DragStarted;
			_panel.DragEnded += DragDockPanel_DragFinished;
			_panel.Dragged += DragDockPanel_DragMoved;

			_panel.ResizeStarted += DragDockPanel_ResizeStarted;
			_panel.ResizeEnded += DragDockPanel_ResizeEnded;
			_panel.Resizing += DragDockPanel_Resized;

			_panel.Minimizing += DragDockPanel_Minimizing;
			_panel.Minimized += DragDockPanel_Minimized;

			_panel.Restored += DragDockPanel_Restored;

			// MinWidth and MinHeight are watched through property descriptors, so a change to
			// either re-stacks the panels.
			DependencyPropertyDescriptor minWidthDesc = DependencyPropertyDescriptor.FromProperty(MinWidthProperty, typeof(DragDockPanel));
			if (minWidthDesc != null)
			{
				minWidthDesc.AddValueChanged(_panel, DragDockPanel_MinWidthChanged);
			}

			DependencyPropertyDescriptor minHeightDesc = DependencyPropertyDescriptor.FromProperty(MinHeightProperty, typeof(DragDockPanel));
			if (minHeightDesc != null)
			{
				minHeightDesc.AddValueChanged(_panel, DragDockPanel_MinHeightChanged);
			}

		}
		private void UnPreparePanel(DragDockPanel _panel)
		{
			DependencyPropertyDescriptor minWidthDesc = DependencyPropertyDescriptor.FromProperty(MinWidthProperty, typeof(DragDockPanel));
			if (minWidthDesc != null)
			{
				minWidthDesc.RemoveValueChanged(_panel, DragDockPanel_MinWidthChanged);
			}

			DependencyPropertyDescriptor minHeightDesc = DependencyPropertyDescriptor.FromProperty(MinHeightProperty, typeof(DragDockPanel));
			if (minHeightDesc != null)
			{
				minHeightDesc.RemoveValueChanged(_panel, DragDockPanel_MinHeightChanged);
			}
		}


		/// <summary>
		/// Puts a ResizingAdorner with LEFT and BOTTOM handles on the panel in this canvas's
		/// adorner layer.
		/// </summary>
		private void AddResizingAdorner(DragDockPanel _panel)
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
			ResizingAdorner resizingAdorner = new ResizingAdorner(RectPos.LEFT | RectPos.BOTTOM, _panel);
			layer.Add(resizingAdorner);
		}
		/// <summary>
		/// Removes every adorner the layer holds for the panel, not only the resizing one.
		/// </summary>
		private void RemoveResizingAdorner(DragDockPanel _panel)
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
			Adorner[] adorners = layer.GetAdorners(_panel);
			if (adorners != null)
			{
				foreach (Adorner _adorner in adorners)
				{
					layer.Remove(_adorner);
				}
			}
		}

		/// <summary>
		/// Null entries from Cast sort last through Int32.MaxValue, and UpdatePanelLayout skips
		/// them.
		/// </summary>
		private IEnumerable<DragDockPanel> GetOrderedPanels()
		{
			return from p in InternalChildren.Cast<DragDockPanel>()
				   orderby p != null ? p.Index : Int32.MaxValue
				   select p;
		}
		/// <summary>
		/// Each panel goes at x = Width - its width, so right edges line up, and its height
		/// (DesiredSize or MinHeight, whichever is larger) advances the running y. With Width 300
		/// and panels 200×100 then 250×80, they land at (100, 0) and (50, 100), leaving posY at
		/// 180.
		/// </summary>
		private void UpdatePanelLayout(bool _animate)
		{
			// Width has to be settled first because every x position is computed from it.
			UpdateWidth();

			double posY = 0.0;
			foreach (DragDockPanel panel in GetOrderedPanels())
			{
				if (panel == null)
				{
					continue;
				}

				double panelWidth = Math.Max(panel.DesiredSize.Width, panel.MinWidth);
				double panelHeight = Math.Max(panel.DesiredSize.Height, panel.MinHeight);

				double panelPosX = Width - panelWidth;
				double panelPosY = posY;

				if (_animate)
				{
					// The dragged panel follows the mouse, so only the others animate toward their
					// new slots.
					if (!ReferenceEquals(panel, mDraggedPanel))
					{
						panel.AnimatePosition(panelPosX, panelPosY);
					}
				}
				else
				{
					panel.UpdatePosition(panelPosX, panelPosY);
				}

				posY += panelHeight;
			}

			double newHeight;
			// Height follows the stack total; an unset Height with posY 180 becomes 210.
			if (ValueBasedOnRange(Height, posY, mHeightInAdvance, out newHeight))
			{
				Height = newHeight;
			}
		}
		/// <summary>
		/// Takes the widest child (DesiredSize or MinWidth) and fits Width to it with
		/// mWidthInAdvance slack; returns true and raises Resize only when Width was changed.
		/// </summary>
		private bool UpdateWidth()
		{
			double panelsWidth = 0.0;
			for (int i = 0; i < InternalChildren.Count; i++)
			{
				FrameworkElement child = InternalChildren[i] as FrameworkElement;
				if (child == null)
				{
					continue;
				}

				double panelWidth = Math.Max(child.DesiredSize.Width, child.MinWidth);
				if (panelWidth > panelsWidth)
				{
					panelsWidth = panelWidth;
				}
			}

			double newWidth;
			if (ValueBasedOnRange(Width, panelsWidth, mWidthInAdvance, out newWidth))
			{
				// When Width was still unset, the delta is reported as the negative of the new
				// width.
				double dWidth = Double.IsNaN(Width) ? -1.0 * newWidth : newWidth - Width;
				Width = newWidth;

				RectResingInfo resizingInfo = new RectResingInfo() { WidthChange = dWidth, ResizingHandle = RectPos.LEFT, ResizingDir = ResizeDir.HORIZONTAL };
				RaiseEvent(new ResizeRoutedEventArgs(ResizeEvent, this) { ResizingInfo = resizingInfo });
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gives hysteresis so small changes leave the base alone. With base 100 and range 30: a
		/// NaN base gives changing + range; changing 80 keeps 100 (false); 62 shrinks to 70; 99
		/// grows to 130; anything else, such as 150, becomes changing + 10 = 160, never below 0.
		/// </summary>
		private bool ValueBasedOnRange(double _baseVal, double _changingVal, double _range, out double _result)
		{
			_result = 0.0;
			if (Double.IsNaN(_baseVal))
			{
				_result = _changingVal + _range;
				return true;
			}

			// Inside the band from base - range - 5 to base - 3, both ends excluded, the current
			// value is kept.
			if (_baseVal - 3.0 > _changingVal && _changingVal > _baseVal - _range - 5.0)
			{
				//no need to expand
				return false;
			}

			if (DoubleUtil.GreaterThanOrClose(_changingVal, _baseVal - _range - 10.0) &&
				DoubleUtil.LessThanOrClose(_changingVal, _baseVal - _range - 5.0))
			{
				//make base val smaller
				_result = _baseVal - _range;
				return true;
			}

			if (DoubleUtil.GreaterThanOrClose(_changingVal, _baseVal - 3.0) &&
				DoubleUtil.LessThanOrClose(_changingVal, _baseVal + 1.0))
			{
				//make base val bigger
				_result = _baseVal + _range;
				return true;
			}

			_result = _baseVal < _changingVal ? (_changingVal + 10.0) : (_changingVal + 10.0);
			if (DoubleUtil.LessThanOrClose(_result, 0.0))
			{
				_result = 0.0;
			}

			return true;
		}

		/// <summary>
		/// Adds _delta to Canvas.Left of every child except the panel being resized.
		/// </summary>
		private void PushPanelsLeft(double _delta)
		{
			for (int i=0;i<InternalChildren.Count;i++)
			{
				UIElement child = InternalChildren[i];
				if (child == null || ReferenceEquals(child, mResizedPanel))
				{
					continue;
				}

				double oldLeft = Canvas.GetLeft(child);
				Canvas.SetLeft(child, oldLeft+_delta);
			}
		}

		private void DragDockPanel_DragStarted(object sender, DragEventArgs args)
		{
			mDraggedPanel = (DragDockPanel)sender;
		}
		/// <summary>
		/// Swaps Index with the first other panel whose hit band contains the probe point, then
		/// animates the new order.
		/// </summary>
		private void DragDockPanel_DragMoved(object sender, DragEventArgs args)
		{
			// A purely horizontal move cannot change the vertical order.
			if (DoubleUtil.IsZero(args.VerticalChange))
			{
				return;
			}

			// A positive vertical change probes from the dragged panel's bottom edge, otherwise
			// from its top edge, both at its horizontal centre.
			bool dragUpper = args.VerticalChange > 0.0;
			Point dragPoint = new Point();
			dragPoint.X = Canvas.GetLeft(mDraggedPanel) + mDraggedPanel.ActualWidth / 2.0;
			if (dragUpper)
			{
				dragPoint.Y = Canvas.GetTop(mDraggedPanel) + mDraggedPanel.ActualHeight;
			}
			else
			{
				dragPoint.Y = Canvas.GetTop(mDraggedPanel);
			}

			double xPadding = 30.0;
			double yPadding = 100.0;
			bool rearrage = false;
			foreach (DragDockPanel panel in Children)
			{
				// A panel still animating is not yet at its slot, so its Canvas position is not
				// used for hit testing.
				if (ReferenceEquals(panel, mDraggedPanel) || panel.IsAnimatingPosition)
				{
					continue;
				}

				// The hit band is inset 30 on each side and 100 tall: from top + 30 when the
				// change is positive, or ending 30 above the bottom otherwise. A panel at top 200
				// with height 300 gives 230–330 or 370–470.
				double panelWidth = panel.ActualWidth - 2.0 * xPadding;
				double panelLeft = Canvas.GetLeft(panel) + xPadding;

				double panelTop;
				if (dragUpper)
				{
					panelTop = Canvas.GetTop(panel) + xPadding;
				}
				else
				{
					panelTop = Canvas.GetTop(panel) + panel.ActualHeight - xPadding - yPadding;
				}

				double panelBottom = panelTop + yPadding;
				if (panelTop < dragPoint.Y && panelBottom > dragPoint.Y &&
					panelLeft < dragPoint.X && panelLeft + panelWidth > dragPoint.X)
				{
					//replace draggedPanel & panel
					int tempIndex = mDraggedPanel.Index;
					mDraggedPanel.Index = panel.Index;
					panel.Index = tempIndex;

					rearrage = true;
					// At most one swap per move event.
					break;
				}
			}

			if (rearrage)
			{
				UpdatePanelLayout(true);
			}
		}
		/// <summary>
		/// On release every panel, the dragged one included, snaps to its slot without animation.
		/// </summary>
		private void DragDockPanel_DragFinished(object sender, DragEventArgs args)
		{
			mDraggedPanel = null;
			UpdatePanelLayout(false);
		}

		private void DragDockPanel_ResizeStarted(object sender, ResizeEventArgs args)
		{
			mResizedPanel = (DragDockPanel)sender;
		}
		private void DragDockPanel_ResizeEnded(object sender, ResizeEventArgs args)
		{
			mResizedPanel = null;
		}
		/// <summary>
		/// When the canvas width changes, the requested rect and all other panels shift by the same
		/// delta so they stay right-aligned. Only vertical resizes re-stack, since a height change
		/// moves every panel below.
		/// </summary>
		private void DragDockPanel_Resized(object sender, ResizeEventArgs args)
		{
			Rect newDesiredRect = args.DesiredRect;

			double oldWidth = Width;
			if (UpdateWidth())
			{
				double dWidth = Width - oldWidth;
				newDesiredRect = new Rect(args.DesiredRect.Left + dWidth, args.DesiredRect.Top, args.DesiredRect.Width, args.DesiredRect.Height);

				PushPanelsLeft(dWidth);
			}

			// Uses mResizedPanel rather than sender, so ResizeStarted must have been raised first.
			mResizedPanel.UpdateRect(newDesiredRect);
			if (args.ResizingInfo.IsResizingVertically())
			{
				UpdatePanelLayout(false);
			}
		}

		private void DragDockPanel_MinWidthChanged(object sender, EventArgs args)
		{
			UpdatePanelLayout(false); 
		}
		private void DragDockPanel_MinHeightChanged(object sender, EventArgs args)
		{
			UpdatePanelLayout(false);
		}

		/// <summary>
		/// A restored panel gets its resize adorner back; Minimizing removes it before the panel
		/// collapses.
		/// </summary>
		private void DragDockPanel_Restored(object sender, EventArgs e)
		{
			DragDockPanel resizablePanel = (DragDockPanel)sender;

			AddResizingAdorner(resizablePanel);
			UpdatePanelLayout(false);
		}
		private void DragDockPanel_Minimizing(object sender, EventArgs e)
		{
			DragDockPanel resizablePanel = (DragDockPanel)sender;
			RemoveResizingAdorner(resizablePanel);
		}
		private void DragDockPanel_Minimized(object sender, EventArgs e)
		{
			UpdatePanelLayout(false);
		}
	}

}
