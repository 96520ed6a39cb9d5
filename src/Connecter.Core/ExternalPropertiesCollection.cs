/*
 * A name-keyed set of ExternalProperty objects held in an immutable dictionary. The dictionary is
 * replaced by a new one on each add or remove. Writers swap the reference under mLock. Readers
 * such as Contains, GetByName and enumeration read the current reference without locking, so each
 * read sees one whole snapshot. All value access goes through GetByName, which returns null for an
 * unknown name. GetValue, TryGetValue and the OnValue overloads build on it and cast the stored
 * object to the requested type. The async methods run the synchronous ones on the thread pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Connecter
{
    public class ExternalPropertiesCollection : IEnumerable<ExternalProperty>
    {
        private readonly object mLock;
        /// <summary>
        /// Swapped, never mutated: an enumeration that has already started keeps iterating the old
        /// snapshot while later adds and removes build new dictionaries.
        /// </summary>
        private ImmutableDictionary<string, ExternalProperty> mProperties;

        public ExternalPropertiesCollection()
        {
            mLock = new object();
            mProperties = ImmutableDictionary<string, ExternalProperty>.Empty;
        }

        public bool Contains(string name)
        {
            return mProperties.ContainsKey(name);
        }

        public void AddReadOnly(string name, object value)
        {
            Add(name, value, isReadOnly: true);
        }

        /// <summary>
        /// Each call wraps the value in a new ExternalProperty. Because of that,
        /// ImmutableDictionary.Add sees a different value for an existing name and throws
        /// ArgumentException, so a second Add of the same name fails instead of replacing it.
        /// </summary>
        public void Add(string name, object value, bool isReadOnly = false)
        {
            lock (mLock)
                mProperties = mProperties.Add(name, new ExternalProperty(name, value, isReadOnly));
        }

        /// <summary>
        /// For an absent name this returns false without taking the lock. Otherwise it swaps in a
        /// copy without the name and returns true.
        /// </summary>
        public bool Remove(string name)
        {
            if (!mProperties.ContainsKey(name))
                return false;

            lock (mLock)
                mProperties = mProperties.Remove(name);

            return true;
        }

        /// <summary>
        /// An unknown name makes GetByName return null, so this throws NullReferenceException. A
        /// read-only property throws InvalidOperationException from the ExternalProperty setter.
        /// </summary>
        public void UpdateValue(string name, object value)
        {
            GetByName(name).Value = value;
        }

        public void UpdateValue<TPropertyValue>(string name, TPropertyValue value)
        {
            GetByName(name).Value = value;
        }

        public ExternalProperty GetByName(string name)
        {
            ExternalProperty property = null;
            // TryGetValue leaves property null when the name is missing; a null name makes the
            // dictionary throw ArgumentNullException.
            mProperties.TryGetValue(name, out property);
            return property;
        }

        /// <summary>
        /// A missing name gives default(T), e.g. 0 for int. A stored value of another type throws
        /// InvalidCastException, and a stored null read as int throws NullReferenceException when
        /// unboxed.
        /// </summary>
        public T GetValue<T>(string propertyName)
        {
            var property = GetByName(propertyName);
            if (property != null)
                return (T)property.Value;

            return default(T);
        }

        /// <summary>
        /// Returns true whenever the name exists, even if the stored value is null. A failing cast
        /// throws instead of returning false.
        /// </summary>
        public bool TryGetValue<T>(string propertyName, out T result)
        {
            var property = GetByName(propertyName);
            if (property != null)
            {
                result = (T)property.Value;
                return true;
            }
            
            result = default(T);
            return false;
        }

        public void OnValue(string propertyName, System.Action<object> action, System.Action onNotFound = null)
        {
            var property = GetByName(propertyName);
            if (property != null)
                action(property.Value);

            else
            {
                if (onNotFound != null)
                    onNotFound();
            }
        }

        public void OnValue<T>(string propertyName, System.Action<T> action, System.Action onNotFound = null)
        {
            var property = GetByName(propertyName);
            if (property != null)
                action((T)property.Value);

            else
            {
                if (onNotFound != null)
                    onNotFound();
            }
        }

        /// <summary>
        /// For a missing name the result comes from onNotFound when it is given, and is
        /// default(TResult) otherwise.
        /// </summary>
        public TResult OnValue<T, TResult>(string propertyName, System.Func<T, TResult> action, System.Func<TResult> onNotFound = null)
        {
            var property = GetByName(propertyName);
            if (property != null)
                return action((T)property.Value);

            else
            {
                if (onNotFound != null)
                    return onNotFound();
            }

            return default(TResult);
        }



        #region Async versions

        /// <summary>
        /// These wrappers keep the synchronous semantics; exceptions from the wrapped call surface
        /// when the task is awaited.
        /// </summary>
        public async Task<bool> ContainsAsync(string name)
        {
            return await Task.Run(() => Contains(name));
        }

        public async Task AddAsync(string name, object value, bool isReadOnly)
        {
            await Task.Run(() => Add(name, value, isReadOnly));
        }

        /// <summary>
        /// The bool from Remove is dropped, so callers cannot tell whether the name existed.
        /// </summary>
        public async Task RemoveAsync(string name)
        {
            await Task.Run(() => Remove(name));
        }

        public async Task<ExternalProperty> GetByNameAsync(string name)
        {
            return await Task.Run(() => GetByName(name));
        }

        public async Task<T> GetValueAsync<T>(string propertyName)
        {
            return await Task.Run(() => GetValue<T>(propertyName));
        }

        #endregion

        #region IEnumerable implementation

        /// <summary>
        /// Enumerates the values of the snapshot current at the call; their order is set by the
        /// dictionary, not by insertion.
        /// </summary>
        public IEnumerator<ExternalProperty> GetEnumerator()
        {
            return mProperties.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mProperties.Values.GetEnumerator();
        }

        #endregion
    }

    public static class ExternalPropertiesCollectionExtensions
    {
        public static bool Remove(this ExternalPropertiesCollection externalProperties, ExternalProperty property)
        {
            return externalProperties.Remove(property.Name);
        }

        /// <summary>
        /// Each property is removed by its Name; names that are no longer present are skipped
        /// without error.
        /// </summary>
        public static void Remove(this ExternalPropertiesCollection externalProperties, IEnumerable<ExternalProperty> properties)
        {
            foreach (var prop in properties)            
                Remove(externalProperties, prop);            
        }
    }
}
