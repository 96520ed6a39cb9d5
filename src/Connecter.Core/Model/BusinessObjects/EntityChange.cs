/*
 * Models changes to objects that wait until Apply is called. Each EntityChange holds a target and
 * performs one change on it when applied. PropertyChange looks up a public property by name on the
 * target's runtime type through reflection and passes it to a subclass; if the lookup finds
 * nothing, Apply does nothing. PropertyChange<T> writes a stored value into that property.
 * PropertyOfTypeICollectionChange<T> adds or removes stored elements in the collection the
 * property holds. CollectionPropertyChange<T> only hands its stored items to a callback.
 * EntityChangeData pairs an ID string with an untyped value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Connecter.Model.BusinessObjects
{
    public class EntityChangeData
    {
        public string ID { get; private set; }
        public object Value { get; private set; }

        public EntityChangeData(string id, object value)
        {
            this.ID = id;
            this.Value = value;
        }
    }

    public abstract class EntityChange
    {
        /// <summary>
        /// The object the change acts on. Subclasses read it directly, and it is readonly, so it
        /// never changes after construction.
        /// </summary>
        protected readonly object mTarget;

        public abstract void Apply();

        public object Target { get { return mTarget; } }

        public EntityChange(object target)
        {
            this.mTarget = target;
        }
    }

    public abstract class PropertyChange : EntityChange
    {
        protected readonly string mPropertyName;

        protected abstract void OnApply(PropertyInfo propertyInfo);

        /// <summary>
        /// T is inferred from the value argument. For example, Create(item, "Name", "x") yields a
        /// PropertyChange&lt;string&gt;. The property's type is not checked here, so a type
        /// mismatch only shows up when SetValue throws during Apply.
        /// </summary>
        public static PropertyChange<T> Create<T>(object target, string propertyName, T value)
        {
            return new PropertyChange<T>(target, propertyName, value);
        }

        public string PropertyName { get { return mPropertyName; } }

        public PropertyChange(object target, string propertyName)
            : base(target)
        {
            this.mPropertyName = propertyName;
        }

        public override void Apply()
        {
            // We can optimize this implementation by registering
            // all accepted PropertyInfo in this class instance and
            // using them instead of reflection every Typed instance.
            PropertyInfo propertyInfo = this.Target.GetType().GetProperty(mPropertyName);

            // A misspelt or non-public property name is skipped silently instead of failing. A
            // wrong name shows up only as a change that never takes effect. If several public
            // properties share the name, GetProperty throws instead.
            if (propertyInfo != null)
            {
                OnApply(propertyInfo);
            }           
        }       
    }

    public class PropertyOfTypeICollectionChange<T> : PropertyChange
    {
        private readonly CollectionChangeType mChangeType;
        private readonly IEnumerable<T> mElements;

        public PropertyOfTypeICollectionChange(object target, string propertyName, CollectionChangeType changeType,
            IEnumerable<T> elements)
            : base(target, propertyName)
        {
            this.mChangeType = changeType;
            this.mElements = elements;
        }

        protected override void OnApply(PropertyInfo propertyInfo)
        {
            // The property's current value is used only if it implements ICollection<T> for this
            // exact T. A null value or any other collection type turns the change into a no-op.
            var value = propertyInfo.GetValue(mTarget) as ICollection<T>;

            if (value == null)
            {
                return;
            }

            // Any change type other than Add is handled as a removal. mElements is enumerated at
            // this moment, so a lazy sequence reflects its source as it is when Apply runs.
            if (mChangeType == CollectionChangeType.Add)
            {
                foreach (var e in mElements)
                {
                    value.Add(e);
                }
            }
            else
            {
                foreach (var e in mElements)
                {
                    // The result of Remove is ignored, so elements that are not in the collection
                    // are skipped without error.
                    value.Remove(e);
                }
            }
        }
    }

    public class CollectionPropertyChange<T> : EntityChange
    {
        private readonly IEnumerable<T> mItems;
        private readonly Action<IEnumerable<T>> mOnRevert;

        public CollectionPropertyChange(object target, IEnumerable<T> items, Action<IEnumerable<T>> onRevert)
            : base(target)
        {
            this.mItems = items;
            this.mOnRevert = onRevert;
        }

        /// <summary>
        /// Apply does not touch Target or any property. It only calls the onRevert callback with
        /// the stored items, and does nothing when that callback is null.
        /// </summary>
        public override void Apply()
        {
            if (mOnRevert != null)
            {
                mOnRevert(mItems);
            }
        }
    }

    /// <summary>
    /// Represents a <see cref="EntityChange"/> for a property.
    /// </summary>
    public class PropertyChange<T> : PropertyChange
    {       
        private readonly T mValue;

        public PropertyChange(object target, string propertyName, T value)
            : base(target, propertyName)
        {
            this.mValue = value;
        }

        protected override void OnApply(PropertyInfo propertyInfo)
        {
            // A property with no set accessor is skipped silently. A private setter still counts,
            // because SetMethod also returns non-public accessors.
            if (propertyInfo.SetMethod != null)
            {
                propertyInfo.SetValue(Target, mValue);
            }
        }
    }
}
