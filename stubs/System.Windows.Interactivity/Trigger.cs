// Stand-in for System.Windows.Interactivity's TriggerBase<T>, TriggerAction and their collection:
// a trigger attached to an element runs its actions when it fires (InvokeActions), written from
// the caller in 022 (MouseDoubleClickEventTrigger).
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action run by a trigger.
    /// </summary>
    public abstract class TriggerAction : DependencyObject
    {
        /// <summary>
        /// Runs the action with the trigger's parameter (for event triggers, the event arguments).
        /// </summary>
        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }
    }

    /// <summary>
    /// The actions of one trigger, run in order.
    /// </summary>
    public class TriggerActionCollection : Collection<TriggerAction>
    {
    }

    /// <summary>
    /// Base of every trigger; holds the element it is attached to and its actions.
    /// </summary>
    public abstract class TriggerBase : DependencyObject
    {
        private readonly Type mAssociatedType;
        private readonly TriggerActionCollection mActions = new TriggerActionCollection();
        private DependencyObject mAssociatedObject;

        internal TriggerBase(Type associatedType)
        {
            mAssociatedType = associatedType;
        }

        /// <summary>
        /// The actions run when the trigger fires.
        /// </summary>
        public TriggerActionCollection Actions
        {
            get { return mActions; }
        }

        /// <summary>
        /// The element this trigger is attached to, or null when detached.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return mAssociatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == mAssociatedObject)
                return;
            if (mAssociatedObject != null)
                throw new InvalidOperationException("The trigger is already attached to another element.");
            if (dependencyObject != null && !mAssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(String.Format("The trigger can only be attached to a {0}.", mAssociatedType.Name));

            mAssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (mAssociatedObject == null)
                return;
            OnDetaching();
            mAssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Runs every action with the given parameter.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in mActions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// A trigger that can be attached to elements of type T only.
    /// </summary>
    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
