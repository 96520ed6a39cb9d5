// Stand-in for System.Windows.Interactivity's Interaction and BehaviorCollection: the behaviors of
// an element, kept in an attached property; adding one attaches it to the element, removing it
// detaches it. Written from the callers in 022 (Interaction.GetBehaviors(d).Add/Remove/OfType).
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors",
            typeof(BehaviorCollection),
            typeof(Interaction),
            new PropertyMetadata(null));

        /// <summary>
        /// The behaviors of the element, created on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// The behaviors attached to one element.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject mOwner;

        internal BehaviorCollection(DependencyObject owner)
        {
            mOwner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            item.Attach(mOwner);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            item.Attach(mOwner);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
            {
                behavior.Detach();
            }
            base.ClearItems();
        }
    }
}
