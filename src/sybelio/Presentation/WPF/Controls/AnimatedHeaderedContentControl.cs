namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;

	/// <summary>
	/// Header control placed on a Canvas that can glide to a new position, or a new position and
	/// size. When an animation ends, the end values become the control's own values, so later
	/// direct moves are not overridden by a held animation.
	/// </summary>
	public class AnimatedHeaderedContentControl : HeaderedContentControl
	{
		private static readonly Duration sAnimationDuration = new Duration(TimeSpan.FromMilliseconds(250));

		private int mRunningPositionAnimations;

		/// <summary>
		/// True while a position animation started by AnimatePosition or AnimateSizeAndPosition
		/// runs.
		/// </summary>
		public bool IsAnimatingPosition
		{
			get { return mRunningPositionAnimations > 0; }
		}

		public void AnimatePosition(double x, double y)
		{
			mRunningPositionAnimations = 2;
			Animate(Canvas.LeftProperty, Canvas.GetLeft(this), x, OnPositionAnimationCompleted);
			Animate(Canvas.TopProperty, Canvas.GetTop(this), y, OnPositionAnimationCompleted);
		}

		/// <summary>
		/// OnSizeAndPositionAnimationCompleted runs once, after all four values have arrived.
		/// </summary>
		public void AnimateSizeAndPosition(double x, double y, double width, double height)
		{
			int running = 4;
			EventHandler completed = (s, e) =>
			{
				if (--running == 0)
				{
					OnSizeAndPositionAnimationCompleted();
				}
			};

			mRunningPositionAnimations = 2;
			Animate(Canvas.LeftProperty, Canvas.GetLeft(this), x, OnPositionAnimationCompleted + completed);
			Animate(Canvas.TopProperty, Canvas.GetTop(this), y, OnPositionAnimationCompleted + completed);
			Animate(WidthProperty, ActualWidth, width, completed);
			Animate(HeightProperty, ActualHeight, height, completed);
		}

		protected virtual void OnSizeAndPositionAnimationCompleted()
		{
		}

		private void OnPositionAnimationCompleted(object sender, EventArgs e)
		{
			if (mRunningPositionAnimations > 0)
			{
				--mRunningPositionAnimations;
			}
		}

		private void Animate(DependencyProperty property, double from, double to, EventHandler completed)
		{
			// An unset Canvas position reads as NaN; the animation then starts from 0.
			var animation = new DoubleAnimation(double.IsNaN(from) ? 0.0 : from, to, sAnimationDuration, FillBehavior.HoldEnd);
			animation.Completed += (s, e) =>
			{
				// Hand the end value over to the property itself and drop the animation.
				SetValue(property, to);
				BeginAnimation(property, null);
				completed(s, e);
			};

			BeginAnimation(property, animation);
		}
	}
}
