// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T>: a piece of logic that is
// attached to one element, written from the callers in 022 (Attach/Detach, AssociatedObject,
// OnAttached/OnDetaching overrides, dependency properties and bindings on the behavior).
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Base of every behavior; holds the element it is attached to.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type mAssociatedType;
        private DependencyObject mAssociatedObject;

        internal Behavior(Type associatedType)
        {
            mAssociatedType = associatedType;
        }

        /// <summary>
        /// The element this behavior is attached to, or null when detached.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return mAssociatedObject; }
        }

        /// <summary>
        /// Attaches to the element; a behavior serves one element at a time.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == mAssociatedObject)
                return;
            if (mAssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !mAssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(String.Format("The behavior can only be attached to a {0}.", mAssociatedType.Name));

            mAssociatedObject = dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches from the element it is attached to.
        /// </summary>
        public void Detach()
        {
            if (mAssociatedObject == null)
                return;
            OnDetaching();
            mAssociatedObject = null;
        }

        /// <summary>
        /// Called after the behavior has been attached; AssociatedObject is set.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached; AssociatedObject is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behavior that can be attached to elements of type T only.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// The element this behavior is attached to, or null when detached.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
