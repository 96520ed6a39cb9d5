/*
 * Progress bar that shows the indeterminate state by sliding the template part named GlowRect from
 * left to right forever, animating its left margin. The glow is started or stopped when
 * IsIndeterminate changes, on the first arrange, and on every render-size change. Each restart
 * re-reads the width, so the sweep matches the current size. If the template has no GlowRect,
 * nothing animates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Connecter.Controls
{
    public class LinearProgressBar : ProgressBar
    {
        private FrameworkElement mGlowRect;
        private bool mInitialized;

        static LinearProgressBar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LinearProgressBar),
                     new FrameworkPropertyMetadata(typeof(LinearProgressBar)));
            // Overriding the metadata attaches the change callback for this type only.
            ProgressBar.IsIndeterminateProperty.OverrideMetadata(typeof(LinearProgressBar), new FrameworkPropertyMetadata(LinearProgressBar.IsIndeterminateChanged));
        }

        public LinearProgressBar()
        {
        }

        private static void IsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBar = (LinearProgressBar)d;

            var isIndeterminate = (bool)e.NewValue;
            progressBar.StartStopIndeterminateGlowAnimation(isIndeterminate);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.mGlowRect = this.GetTemplateChild("GlowRect") as FrameworkElement;
        }

        private void StartStopIndeterminateGlowAnimation(bool start)
        {
            if (mGlowRect == null)
                return;

            if (start)
            {
                // The sweep runs at 200 px per second. For example, an ActualWidth of 400 gives a
                // 2 s sweep and a 3 s duration, so the margin holds at the end value for the final
                // second before repeating.
                TimeSpan offscreenTime = TimeSpan.FromSeconds(ActualWidth / 200);
                var animation = new ThicknessAnimationUsingKeyFrames();
                animation.RepeatBehavior = RepeatBehavior.Forever;
                animation.Duration = offscreenTime.Add(TimeSpan.FromSeconds(1));
                // Caps the animation at 30 frames per second.
                Timeline.SetDesiredFrameRate(animation, 30);
                // Each cycle starts with the left margin at -150, left of the bar's start.
                var beforeKeyFrame = new LinearThicknessKeyFrame { KeyTime = TimeSpan.FromSeconds(0), Value = new Thickness(-150, 0, 0, 0) };
                // The width is captured when the animation starts; OnRenderSizeChanged starts it
                // again with the new width.
                var endKeyFrame = new LinearThicknessKeyFrame { KeyTime = offscreenTime, Value = new Thickness(ActualWidth, 0, 0, 0) };
                animation.KeyFrames.Add(beforeKeyFrame);
                animation.KeyFrames.Add(endKeyFrame);

                // BeginAnimation replaces any running Margin animation, so repeated restarts don't
                // stack.
                mGlowRect.BeginAnimation(FrameworkElement.MarginProperty, animation);
            }
            else
            {
                // Passing null removes the animation, and Margin returns to its base value.
                mGlowRect.BeginAnimation(FrameworkElement.MarginProperty, null);
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The flag limits this check to the first arrange. A change callback that ran before
            // OnApplyTemplate found mGlowRect null and returned, so the first arrange starts the
            // glow instead.
            if (!mInitialized)
            {
                if (this.IsIndeterminate)
                {
                    StartStopIndeterminateGlowAnimation(true);
                }
                mInitialized = true;
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// The first arrange and a bar shown from collapsed start the glow while the width is
        /// still 0; the new size restarts it across the whole bar.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.IsIndeterminate)
            {
                StartStopIndeterminateGlowAnimation(true);
            }
        }
    }
}
