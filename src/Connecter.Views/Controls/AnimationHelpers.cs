using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Connecter.Controls
{
    public static class AnimationHelpers
    {
        /// <summary>Starts the specified animation.</summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <param name="toValue">The to value.</param>
        /// <param name="animationDurationSeconds">Duration of the animation in seconds.</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
        {
            // Same animation with no completion callback.
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }
        /// <summary>Starts the specified animation.</summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <param name="toValue">The to value.</param>
        /// <param name="animationDurationSeconds">Duration of the animation in seconds.</param>
        /// <param name="completedEvent">An optional event handler which should be triggered when the animation completes.</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
        {
            // The property must hold a double, and the animation starts from its current, possibly
            // animated, value so a restart continues smoothly.
            double fromValue = (double)animatableElement.GetValue(dependencyProperty);

            DoubleAnimation anim = new DoubleAnimation();
            anim.From = new Nullable<double>(fromValue);
            anim.To = new Nullable<double>(toValue);
            anim.Duration = TimeSpan.FromSeconds(animationDurationSeconds);
            // The handler copies the final value before removing the animation; reversed, GetValue
            // would return the base value instead.
            anim.Completed += (sender, e) =>
            {
                // need to force the property to be set from the animation since wpf doesn't preserve the value of the animation
                animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                // get rid of the animation or it holds the property value
                CancelAnimation(animatableElement, dependencyProperty);

                // if someone wants to be called back when the animation is complete then call them
                if ((completedEvent != null))
                {
                    // The sender here is the animation's clock, not the element.
                    completedEvent(sender, e);
                }
            };
            // Completed is attached before freezing, since a frozen animation can no longer be
            // changed.
            anim.Freeze();
            // Any animation already running on this property is replaced.
            animatableElement.BeginAnimation(dependencyProperty, anim);
        }

        /// <summary>Cancels an animation</summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null removes the animation, so the property shows its base value again.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
