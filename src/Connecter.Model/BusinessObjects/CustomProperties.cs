using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.Model.Items;
using sybelio;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// What every custom property definition shares: identity, name and value type. Instances made
    /// from it start with the definition's default value.
    /// </summary>
    public abstract class CustomPropertyDefinitionBase : ICustomPropertyDefinition
    {
        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
        public CustomPropertyType PropertyType { get; private set; }

        public event EventHandler NameChanged;

        protected CustomPropertyDefinitionBase(long id, Guid guid, string name, CustomPropertyType propertyType)
        {
            ID = id;
            Guid = guid;
            Name = name;
            PropertyType = propertyType;
        }

        public void Rename(string newName)
        {
            if (string.Equals(Name, newName))
                return;

            Name = newName;
            NameChanged?.Invoke(this, EventArgs.Empty);
        }

        public ICustomPropertyInstance CreatePropertyInstance(long id, Guid guid)
        {
            return new CustomPropertyInstance(id, guid, this, this.GetDefaultValue());
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A definition whose value is free, of its property type.
    /// </summary>
    public sealed class CustomPropertyDefinition : CustomPropertyDefinitionBase
    {
        public CustomPropertyDefinition(long id, Guid guid, string name, CustomPropertyType propertyType)
            : base(id, guid, name, propertyType)
        {
        }
    }

    /// <summary>
    /// A definition whose values are chosen from its own shared list.
    /// </summary>
    public sealed class SharedCustomPropertyDefinition : CustomPropertyDefinitionBase, ISharedCustomPropertyDefinition
    {
        private ImmutableList<ISharedCustomPropertyValue> mValues;

        public IEnumerable<ISharedCustomPropertyValue> Values { get { return mValues; } }

        public event SingleValueArgsEventHandler<ISharedCustomPropertyValue> ValueAdded;
        public event SingleValueArgsEventHandler<ISharedCustomPropertyValue> ValueRemoved;

        /// <summary>
        /// The stored values are read with the definition's property type.
        /// </summary>
        public SharedCustomPropertyDefinition(long id, Guid guid, string name, CustomPropertyType propertyType, IEnumerable<CustomPropertyDefinitionValueEntity> values)
            : base(id, guid, name, propertyType)
        {
            mValues = (values ?? Enumerable.Empty<CustomPropertyDefinitionValueEntity>())
                .Select(v => (ISharedCustomPropertyValue)new SharedCustomPropertyValue(v.ID, v.Guid.ToGuid(), this, propertyType.DeserializeValueFromString(v.Value)))
                .ToImmutableList();
        }

        public void AddValue(ISharedCustomPropertyValue value)
        {
            mValues = mValues.Add(value);
            ValueAdded?.Invoke(this, new SingleValueEventArgs<ISharedCustomPropertyValue>(value));
        }

        /// <summary>
        /// A value not in the list is ignored.
        /// </summary>
        public void RemoveValue(ISharedCustomPropertyValue value)
        {
            var values = mValues.Remove(value);
            if (ReferenceEquals(values, mValues))
                return;

            mValues = values;
            ValueRemoved?.Invoke(this, new SingleValueEventArgs<ISharedCustomPropertyValue>(value));
        }
    }

    /// <summary>
    /// One entry in a shared definition's list of values.
    /// </summary>
    public sealed class SharedCustomPropertyValue : ISharedCustomPropertyValue
    {
        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public ISharedCustomPropertyDefinition Definition { get; private set; }
        public object Value { get; private set; }
        public CustomPropertyType PropertyType { get { return Definition.PropertyType; } }

        public event EventHandler ValueChanged;

        public SharedCustomPropertyValue(long id, Guid guid, ISharedCustomPropertyDefinition definition, object value)
        {
            ID = id;
            Guid = guid;
            Definition = definition;
            Value = value;
        }

        public void SetValue(object value)
        {
            if (Equals(Value, value))
                return;

            Value = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }

    /// <summary>
    /// The value of a custom property on one item. A value set with a transaction adds
    /// CustomPropertyInstanceValueChanged and registers the old value for undo.
    /// </summary>
    public sealed class CustomPropertyInstance : ICustomPropertyInstance, ITransactionalObject
    {
        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public ICustomPropertyDefinition Definition { get; private set; }
        public object Value { get; private set; }
        public string Name { get { return Definition.Name; } }
        public CustomPropertyType PropertyType { get { return Definition.PropertyType; } }

        public event EventHandler ValueChanged;

        public CustomPropertyInstance(long id, Guid guid, ICustomPropertyDefinition definition, object value)
        {
            ID = id;
            Guid = guid;
            Definition = definition;
            Value = value;
        }

        public void SetValue(ITransaction transaction, object value)
        {
            var oldValue = Value;
            if (Equals(oldValue, value))
                return;

            if (transaction != null)
            {
                transaction.RegisterChange(this, oldValue);
                transaction.AddDomainEvent(new CustomPropertyInstanceValueChanged(this, oldValue, value));
            }

            SetValueCore(value);
        }

        void ITransactionalObject.RevertChanges(IReadOnlyList<object> changes)
        {
            // Each change is the value before a SetValue; the oldest one is the value to restore.
            if (changes.Count > 0)
                SetValueCore(changes[0]);
        }

        private void SetValueCore(object value)
        {
            Value = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return $"{Name}: {Value}";
        }
    }
}
