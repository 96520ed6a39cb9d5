using Connecter;
using Connecter.IO;
using sybelio.ComponentModel;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Connecter.Model
{
    /// <summary>
    /// Base class for file format specific metadata
    /// </summary>
    public class FileFormatData : NotifyingPropertyChangeObject
    {
        /// <summary>
        /// Gets an empty file format data instance
        /// </summary>
        public static readonly FileFormatData Empty = new FileFormatData();

        /// <summary>
        /// Only SetProperty takes this lock; readers read the mProperties reference directly, which
        /// works because each write swaps in a new immutable dictionary and never alters the one a
        /// reader already holds.
        /// </summary>
        private readonly ReaderWriterLockSlim mReadWriteLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Replaced wholesale on every write, so a reader sees either the old or the new set of
        /// properties, never a half-updated one.
        /// </summary>
        private ImmutableDictionary<string, object> mProperties = ImmutableDictionary<string, object>.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFormatData"/> class.
        /// </summary>
        public FileFormatData ()
        {
        }

        /// <summary>
        /// Checks if the given property name is contained in the collection
        /// </summary>
        /// <param name="propertyName">name of the property</param>
        /// <returns><c>true</c>, if the method contains the property with the given name; <c>false</c> otherwise</returns>
        public bool ContainsProperty(string propertyName)
        {
            return mProperties.ContainsKey(propertyName);
        }

        /// <summary>
        /// Gets the in the property with the given name
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The value of the given property</returns>
        public object GetPropertyValue(string propertyName)
        {
            // Returns null both for a missing name and for a name stored with a null value; use
            // TryGetPropertyValue to tell them apart.
            return mProperties.GetValueOrDefault(propertyName);
        }

        /// <summary>
        /// Checks if the property with the given name is contained in the collection
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The value of the property, this will be null, if the method <c>false</c> is returned</param>
        /// <returns><c>true</c>, if the property exists; <c>false</c> otherwise</returns>
        public bool TryGetPropertyValue(string propertyName, out object value)
        {
            return mProperties.TryGetValue(propertyName, out value);
        }

        /// <summary>
        /// Gets the in the property with the given name
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The value of the given property</returns>
        public T GetPropertyValue<T>(string propertyName)
        {
            // Throws KeyNotFoundException for a missing name and InvalidCastException if the
            // stored value is not a T.
            return (T)mProperties[propertyName];
        }

        /// <summary>
        /// Checks if the property with the given name is contained in the collection
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The value of the property, this will be null, if the method <c>false</c> is returned</param>
        /// <returns><c>true</c>, if the property exists; <c>false</c> otherwise</returns>
        public bool TryGetPropertyValue<T>(string propertyName, out T value)
        {
            object v = null;
            if (mProperties.TryGetValue(propertyName, out v))
            {
                // The cast still throws InvalidCastException when the stored value has another
                // type; only a missing name gives false.
                value = (T)v;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Checks if the given property name is contained in the collection
        /// </summary>
        /// <param name="propertyName">name of the property</param>
        /// <returns><c>true</c>, if the method contains the property with the given name; <c>false</c> otherwise</returns>
        public Task<bool> ContainsPropertyAsync(string propertyName)
        {
            // Runs the lookup on the thread pool so that callers can await it; the lookup itself
            // does not block.
            return Task.Run(() => ContainsProperty(propertyName));
        }

        /// <summary>
        /// Gets the in the property with the given name
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The value of the given property</returns>
        public Task<object> GetPropertyValueAsync(string propertyName)
        {
            return Task.Run(() => GetPropertyValue(propertyName));
        }

        /// <summary>
        /// Gets the in the property with the given name
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The value of the given property</returns>
        public Task<T> GetPropertyValueAsync<T>(string propertyName)
        {
            return Task.Run(() => GetPropertyValue<T>(propertyName));
        }

        /// <summary>
        /// Checks if the property with the given name is contained in the collection
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>A successful result holding the value, if the property exists; unsuccessful otherwise</returns>
        public Task<GetPropertyValueResult> TryGetPropertyValueAsync(string propertyName)
        {
            return Task.Run(() =>
            {
                object value;
                if (TryGetPropertyValue(propertyName, out value))
                {
                    return GetPropertyValueResult.Successful(value);
                }
                // A shared Failed result is returned rather than a new one for every miss.
                return GetPropertyValueResult.Failed;
            });
        }

        /// <summary>
        /// Checks if the property with the given name is contained in the collection
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>A successful result holding the value, if the property exists; unsuccessful otherwise</returns>
        public Task<GetPropertyValueResult<T>> TryGetPropertyValueAsync<T>(string propertyName)
        {
            return Task.Run(() =>
            {
                T value;
                if (TryGetPropertyValue<T>(propertyName, out value) == false)
                    return GetPropertyValueResult<T>.Failed;

                return GetPropertyValueResult<T>.Successful(value);
            });
        }

        /// <summary>
        /// Sets the property
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The value of the property</param>
        protected void SetProperty(string propertyName, object value)
        {
            mReadWriteLock.DoWrite(() =>
                {
                    // ImmutableDictionary.Add throws on a duplicate key, so an existing entry is
                    // removed first; the effect is add-or-replace.
                    if (mProperties.ContainsKey(propertyName))
                    {
                        mProperties = mProperties.Remove(propertyName);
                    }
                    // A null value is stored as a real entry, so ContainsProperty reports true for
                    // it.
                    mProperties = mProperties.Add(propertyName, value);
                });
        }
    }
}
