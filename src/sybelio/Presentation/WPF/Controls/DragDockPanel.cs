/*
 * Adds minimize and restore to a resizable panel: a templated toggle button shrinks the panel into
 * a 30 by 30 square at its top-right corner, and a second click animates it back to its saved size
 * and place. A click calls Minimize or Restore. These save or read the pre-minimize fields, set
 * IsMinimizing or IsRestoring, raise Minimizing or Restoring, and start AnimateSizeAndPosition
 * from the base class. When the base reports the animation done,
 * OnSizeAndPositionAnimationCompleted finishes whichever transition flag is set: it clears the
 * flag, updates IsMinimized and raises Minimized or Restored.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	public class DragDockPanel : ResizablePanel
	{
		#region private consts

		/// <summary>
		/// Name of the template part whose click toggles minimizing; if the template has no such
		/// part, OnApplyTemplate hooks nothing and the panel cannot be toggled.
		/// </summary>
		private const string mMinimizeToggleButtonPartString = "PART_MinimizeToggleButton";

		#endregion

		#region private fields

		// hold previous size and position of control so we can return to it when restoring
		private double mWidthBeforeMinimize;
		private double mHeightBeforeMinimize;

		/// <summary>
		/// Minimize zeroes MinWidth and MinHeight so the panel can shrink to 30, so the old values
		/// are kept here for OnRestored to put back.
		/// </summary>
		private double mMinWidthBeforeMinimize;
		private double mMinHeightBeforeMinimize;

		/// <summary>
		/// These come from the Canvas.Left and Canvas.Top attached properties, so the saved place
		/// only means something when the panel is positioned on a Canvas.
		/// </summary>
		private double mPositionBeforeMinimize_X;
		private double mPositionBeforeMinimize_Y;

		#endregion

		#region public properties

		/// <summary>
		/// Turns true only when the minimize animation finishes and false only when the restore
		/// animation finishes, so it stays true for the whole restore animation.
		/// </summary>
		public bool IsMinimized
		{
			get
			{
				return (bool)GetValue(IsMinimizedProperty);
			}
			private set
			{
				SetValue(IsMinimizedProperty, value);
			}
		}
		public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register("IsMinimized", typeof(bool), typeof(DragDockPanel), new PropertyMetadata(false));

		public int Index
		{
			get
			{
				return (int)GetValue(IndexProperty);
			}
			set
			{
				SetValue(IndexProperty, value);
			}
		}
		public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(DragDockPanel), new UIPropertyMetadata(-1));

		/// <summary>
		/// Read-only to callers through its key; true for the span of the minimize animation, and
		/// read by OnSizeAndPositionAnimationCompleted to choose OnMinimized.
		/// </summary>
		public bool IsMinimizing
        {
			get
			{
				return (bool)GetValue(IsMinimizingProperty);
			}
			private set
			{
				SetValue(IsMinimizingPropertyKey, value);
			}
        }

		private static readonly DependencyPropertyKey IsMinimizingPropertyKey = DependencyProperty.RegisterReadOnly("IsMinimizing", typeof(bool), typeof(DragDockPanel), new PropertyMetadata(false));
		public static readonly DependencyProperty IsMinimizingProperty = IsMinimizingPropertyKey.DependencyProperty;

		/// <summary>
		/// True from the start of Restore until its animation completes, when OnRestored clears it.
		/// </summary>
		public bool IsRestoring
		{
			get
			{
				return (bool)GetValue(IsRestoringProperty);
			}
			private set
			{
				SetValue(IsRestoringPropertyKey, value);
			}
		}

		private static readonly DependencyPropertyKey IsRestoringPropertyKey = DependencyProperty.RegisterReadOnly("IsRestoring", typeof(bool), typeof(DragDockPanel), new PropertyMetadata(false));
		public static readonly DependencyProperty IsRestoringProperty = IsRestoringPropertyKey.DependencyProperty;

		#endregion

		#region public events

		/// <summary>
		/// Restoring and Minimizing fire before the animation starts; Restored and Minimized fire
		/// after it completes and the flags have been updated.
		/// </summary>
		public event EventHandler Restoring;
		public event EventHandler Restored;

		public event EventHandler Minimizing;
		public event EventHandler Minimized;

		#endregion
		
		#region constructors

		/// <summary>
		/// Points the default style key at this type, so WPF looks up the default style and
		/// template keyed to DragDockPanel rather than to the base class.
		/// </summary>
		static DragDockPanel()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DragDockPanel),
				new FrameworkPropertyMetadata(typeof(DragDockPanel)));
		}

		public DragDockPanel()
			: base()
		{
		}

		#endregion

		#region event handling

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The as-cast gives null both for a missing part and for a part that is not a
			// ButtonBase, and either case leaves the toggle unwired.
			var minimizeToggleButton = GetTemplateChild(mMinimizeToggleButtonPartString) as ButtonBase;
			if (minimizeToggleButton != null)
			{
				minimizeToggleButton.Click += new RoutedEventHandler(MinimizeToggle_Click);
			}
		}

		#endregion
		
		#region event handling

		/// <summary>
		/// IsMinimized turns true only when the minimize animation completes, so a click during
		/// that animation is ignored.
		/// </summary>
		private void MinimizeToggle_Click(object sender, RoutedEventArgs e)
		{
			if (IsMinimizing)
			{
				return;
			}

			if (IsMinimized)
			{
				Restore();
			}
			else
			{
				Minimize();
			}
		}
		#endregion

		#region private methods

		private void Minimize()
		{
			// save size and position before minimize
			mWidthBeforeMinimize = this.ActualWidth;
			mHeightBeforeMinimize = this.ActualHeight;

			mMinWidthBeforeMinimize = this.MinWidth;
			mMinHeightBeforeMinimize = this.MinHeight;

			mPositionBeforeMinimize_X = Canvas.GetLeft(this);
			mPositionBeforeMinimize_Y = Canvas.GetTop(this);

			// make minimal size to available for this control
			this.MinWidth = 0;
			this.MinHeight = 0;

			// calculate minimized position and size
			double x = mPositionBeforeMinimize_X + mWidthBeforeMinimize - 30;
			double y = mPositionBeforeMinimize_Y;

			// Set before raising Minimizing and starting the animation, so handlers and the
			// completion callback both see the transition in progress.
			IsMinimizing = true;

			if (Minimizing != null)
			{
				Minimizing(this, EventArgs.Empty);
			}

			AnimateSizeAndPosition(x, y, 30, 30);
		}

		protected virtual void OnMinimized()
		{
			IsMinimizing = false;
			IsMinimized = true;

			if (Minimized != null)
			{
				Minimized(this, EventArgs.Empty);
			}
		}

		private void Restore()
		{
			IsRestoring = true;

			if (Restoring != null)
			{
				Restoring(this, EventArgs.Empty);
			}

			// Animates back to the values saved by the last Minimize; MinWidth and MinHeight stay
			// at zero until OnRestored runs, so they do not hold back the growing size during the
			// animation.
			AnimateSizeAndPosition(mPositionBeforeMinimize_X, mPositionBeforeMinimize_Y, mWidthBeforeMinimize, mHeightBeforeMinimize);
		}

		protected virtual void OnRestored()
		{
			IsRestoring = false;
			IsMinimized = false;

			this.MinWidth = mMinWidthBeforeMinimize;
			this.MinHeight = mMinHeightBeforeMinimize;

			if (Restored != null)
			{
				Restored(this, EventArgs.Empty);
			}
		}

		protected override void OnSizeAndPositionAnimationCompleted()
		{
			base.OnSizeAndPositionAnimationCompleted();

			// IsMinimizing is tested first; a completion with neither flag set does nothing beyond
			// the base call.
			if (IsMinimizing)
			{
				OnMinimized();
			}
			else if (IsRestoring)
			{
				OnRestored();
			}
		}

		#endregion private methods
	}
}
