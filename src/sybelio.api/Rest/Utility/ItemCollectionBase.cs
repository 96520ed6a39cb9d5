using System;
using System.Collections.Generic;
using System.Linq;

namespace sybelio.api.Rest.Utility {
    /// <summary>
    /// Base class for all item collections.
    /// </summary>
    public abstract class ItemCollectionBase<TKey, TValue> : IEnumerable<TValue> {
        /// <summary>
        /// Stores the items.
        /// </summary>
        protected Dictionary<TKey, TValue> m_elements = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Returns an element via index.
        /// </summary>
        /// <param name="key">Stores the key of the element.</param>
        /// <returns>Returns the element.</returns>
        public TValue this[ TKey key ] {
            // Throws KeyNotFoundException when the key is absent.
            get {
                return m_elements[ key ];
            }
            // Adds or replaces directly in the dictionary and bypasses Add, so the key need not
            // match the key a subclass would derive from the value.
            set {
                m_elements[ key ] = value;
            }
        }

        /// <summary>
        /// Returns the count of elements in this collection.
        /// </summary>
        public int Count {
            get {
                return m_elements.Count;
            }
        }

        public ItemCollectionBase()
            : base() {
        }

        /// <summary>
        /// Calls the abstract Add from the base constructor, so a subclass Add runs before the
        /// subclass constructor body and must not rely on fields set there. A null items throws
        /// ArgumentNullException.
        /// </summary>
        public ItemCollectionBase( IEnumerable<TValue> items )
            : base() {
            Add( items );
        }

        /// <summary>
        /// Adds an element to this collection.
        /// </summary>
        /// <param name="item">Stores the element we would like to add.</param>
        public abstract void Add( TValue item );

        /// <summary>
        /// Adds a range of items.
        /// </summary>
        /// <param name="items">Stores an enumerable of items.</param>
        public virtual void Add( IEnumerable<TValue> items ) {
            if( items == null ) {
                throw new ArgumentNullException( "parameters", "ParameterCollection::add method : parameters is null!" );
            }

            // Stops at the first item Add rejects; items already added stay in the collection.
            foreach( TValue p in items ) {
                Add( p );
            }
        }

        /// <summary>
        /// Removes the element from this collection if its contained.
        /// </summary>
        /// <param name="item">Stores the item we would like to remove.</param>
        /// <returns>Returns true if the item is contained otherwise false.</returns>
        public abstract bool Remove( TValue item );

        /// <summary>
        /// Removes the element from this collection if its contained.
        /// </summary>
        /// <param name="key">Stores the key of the entry we would like to remove.</param>
        /// <returns>Returns true if the item is contained otherwise false.</returns>
        public abstract bool Remove( TKey key );

        /// <summary>
        /// Clears all items.
        /// </summary>
        public virtual void Clear() {
            m_elements.Clear();
        }

        /// <summary>
        /// Checks if we contain the key.
        /// </summary>
        protected virtual bool ContainsKey( TKey key ) {
            return m_elements.Keys.Contains( key );
        }

        /// <summary>
        /// Checks if the given item is already contained in the collection.
        /// </summary>
        /// <param name="item">Stores the item.</param>
        /// <returns>Returns true if the element is already contained otherwise false.</returns>
        public bool Contains( TValue item ) {
            // Linear scan over the values using default equality, which for reference types
            // without an Equals override means the same instance.
            return m_elements.Values.Contains( item );
        }

        /// <summary>
        /// Returns all keys in an array.
        /// </summary>
        protected TKey[] GetKeys() {
            return m_elements.Keys.ToArray();
        }

        /// <summary>
        /// Returns all values of the collection in an array.
        /// </summary>
        public virtual TValue[] ToArray() {
            // Returns a copy; its order is the dictionary's and is not guaranteed to match
            // insertion order.
            return m_elements.Values.ToArray();
        }

        /// <summary>
        /// GetEnumerator method of the IENumerable interface.
        /// </summary>
        /// <returns>Returns IEnumerator.</returns>
        public IEnumerator<TValue> GetEnumerator() {
            // Adding or removing elements while enumerating makes the enumerator throw
            // InvalidOperationException.
            return m_elements.Values.GetEnumerator();
        }

        /// <summary>
        /// GetEnumerator of the IEnumerable interface.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return m_elements.Values.GetEnumerator();
        }
    }
}
