/*
 * Keeps named external properties in an immutable dictionary. Each add or remove builds a new
 * dictionary and swaps it in under a lock. Contains and GetByName read whichever dictionary is
 * current, without locking. Each ExternalProperty holds a name and a value, and rejects value
 * changes once it is marked read-only.
 */
using System;
using Connecter.IO;
using System.Collections.Immutable;

namespace Connecter.Model
{
	public sealed class ExternalPropertiesCollection
	{
        private readonly object mLock;

        private ImmutableDictionary<string, ExternalProperty> mProperties;

		public ExternalPropertiesCollection()
		{
            mLock = new object();

            mProperties = ImmutableDictionary<string, ExternalProperty>.Empty;
		}

        public bool Contains(string name) => mProperties.ContainsKey(name);

        public void Add(string name, object value, bool isReadOnly)
        {
            lock (mLock)
            {
                // If the name is already present, ImmutableDictionary.Add throws
                // ArgumentException, because the new ExternalProperty is a different value from
                // the stored one.
                mProperties = mProperties.Add(name, new ExternalProperty(name, value, isReadOnly));
            }
        }

        public void Remove(string name)
        {
            // A name that is not present returns early, so removing it does nothing.
            if (!mProperties.ContainsKey(name)) return;

            lock (mLock)
            {
                mProperties = mProperties.Remove(name);
            }
        }

        public ExternalProperty GetByName(string name)
        {
            ExternalProperty result = null;

            // For an unknown name, result stays null, so the caller gets null rather than an
            // exception.
            mProperties.TryGetValue(name, out result);

            return result;
        }
	}

    public sealed class ExternalProperty
    {
        public bool IsReadOnly { get; private set; }

        public string Name { get; private set; }

        private object mValue;

        public object Value
        {
            get => mValue;
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException($"Cannot set external property {Name}! It's read only");

                mValue = value;
            }
        }

        public ExternalProperty(string name, object value, bool isReadOnly)
        {
            Name = name;
            // Value is assigned before IsReadOnly, so the setter's check still sees false. The
            // initial value is therefore stored even for a read-only property.
            Value = value;
            IsReadOnly = isReadOnly;
        }
    }
}
