using System.Windows;
using System.Windows.Interactivity;

namespace Connecter.Interactivity
{
    /// <summary>
    /// Behavior whose subclasses hook into their element in <see cref="Initialize"/> and unhook
    /// in <see cref="Uninitialize"/>, run when the behavior is attached and detached.
    /// </summary>
    public abstract class BehaviorBase<T> : Behavior<T> where T : DependencyObject
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            Initialize();
        }

        protected override void OnDetaching()
        {
            Uninitialize();
            base.OnDetaching();
        }

        /// <summary>
        /// Called once the behavior is attached; AssociatedObject is set.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called before the behavior is detached; AssociatedObject is still set.
        /// </summary>
        protected virtual void Uninitialize()
        {
        }
    }
}
