/*
 * Keeps a map from descriptor to current value and reports changes through four events: additions,
 * removals, and a changing/changed pair around each value write. Every write goes through
 * SetValueCore, which compares the old and new values and skips equal ones, so value events fire
 * only on real changes. Bulk copies between sets pass each ICloneable value through its Clone
 * method. Keys are the descriptor instances themselves, so lookups match by reference.
 */
namespace Connecter
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    public partial class ParameterSet: IParameterSet
    {
        #region Fields

        /// <summary>
        /// Held by SetValueCore while it reads, compares and replaces a value, so the changing
        /// event and the write happen as one step.
        /// </summary>
        private readonly object mLock = new object();
        private readonly Dictionary<ParameterDescriptor, object> mDescriptorValueMap = new Dictionary<ParameterDescriptor, object>();

        #endregion

        #region Events

        public event ParamsAddedEventHandler ParamsAdded;

        public event ParamsRemovedEventHandler ParamsRemoved;

        public event ParamValueChangingEventHandler ParamValueChanging;

        public event ParamValueChangedEventHandler ParamValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the dictionary's live key view rather than a copy. Changing the set while
        /// enumerating it throws, which is why SyncWith and AddOrUpdateParametersFrom snapshot with
        /// ToArray first.
        /// </summary>
        public IEnumerable<ParameterDescriptor> Descriptors
        {
            get { return mDescriptorValueMap.Keys; }
        }

        public int ParametersCount
        {
            get { return mDescriptorValueMap.Count; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unlike TryGetValue, an unknown descriptor raises ParameterNotFoundException with its
        /// name; a stored null comes back as null.
        /// </summary>
        public object GetValue(ParameterDescriptor descriptor)
        {
            var value = default(object);

            if (mDescriptorValueMap.TryGetValue(descriptor, out value))
            {
                return value;
            }

            throw new ParameterNotFoundException(
                string.Format("Param {0} not found", descriptor.Name));
        }

        public bool TryGetValue(ParameterDescriptor descriptor, out object value)
        {
            return mDescriptorValueMap.TryGetValue(descriptor, out value);
        }

        public void SetValue(ParameterDescriptor descriptor, object value)
        {
            SetValueCore(descriptor, value, true);
        }

        /// <summary>
        /// Returns true only when the value was replaced; false means either the descriptor is
        /// absent or the new value equals the old one.
        /// </summary>
        public bool TrySetValue(ParameterDescriptor descriptor, object value)
        {
            return SetValueCore(descriptor, value, false);
        }

        /// <summary>
        /// A descriptor already present keeps its existing value and raises no event; SetValue is
        /// the way to overwrite.
        /// </summary>
        public void Add(ParameterDescriptor descriptor, object value)
        {
            if (!mDescriptorValueMap.ContainsKey(descriptor))
            {
                mDescriptorValueMap.Add(descriptor, value);
                RaiseParamsAdded(new[] { descriptor });
            }
        }

        /// <summary>
        /// Raises one ParamsAdded for just the newly inserted descriptors. Example: with a already
        /// stored and input [a, b, b], only the first b is added and the event lists [b]. If
        /// nothing is new, no event fires.
        /// </summary>
        public void AddRange(IEnumerable<KeyValuePair<ParameterDescriptor, object>> descriptorValuePairs)
        {
            var added = new List<ParameterDescriptor>();

            foreach (var pair in descriptorValuePairs)
            {
                var descriptor = pair.Key;
                if (!mDescriptorValueMap.ContainsKey(descriptor))
                {
                    mDescriptorValueMap.Add(descriptor, pair.Value);
                    added.Add(descriptor);
                }
            }

            if (added.Any())
            {
                RaiseParamsAdded(added);
            }
        }

        public void Remove(ParameterDescriptor descriptor)
        {
            if (mDescriptorValueMap.Remove(descriptor))
            {
                RaiseParamsRemoved(new[] { descriptor });
            }
        }

        public void Clear()
        {
            if (mDescriptorValueMap.Any())
            {
                // Keys is a live view that Clear would empty, so the removed descriptors are
                // copied first for the event.
                var removed = mDescriptorValueMap.Keys.ToArray();
                mDescriptorValueMap.Clear();
                RaiseParamsRemoved(removed);
            }
        }

        /// <summary>
        /// Pulls values only for descriptors this set already has; descriptors found only in other
        /// are ignored, and equal values raise no events.
        /// </summary>
        public void SyncWith(IParameterSet other)
        {
            foreach (var descriptor in Descriptors.ToArray())
            {
                object value;
                if (other.TryGetValue(descriptor, out value))
                {
                    TrySetValue(descriptor, TryCloneValue(value));
                }
            }
        }

        /// <summary>
        /// Shared descriptors take other's value through TrySetValue; new ones are added one at a
        /// time, each raising its own ParamsAdded.
        /// </summary>
        public void AddOrUpdateParametersFrom(IParameterSet other)
        {
            foreach (var descriptor in other.Descriptors.ToArray())
            {
                if (mDescriptorValueMap.ContainsKey(descriptor))
                {
                    object value;
                    if (other.TryGetValue(descriptor, out value))
                    {
                        TrySetValue(descriptor, TryCloneValue(value));
                    }
                }
                else
                {
                    // The descriptor came from other's list, so GetValue finds it unless other
                    // changed during the loop.
                    Add(descriptor, TryCloneValue(other.GetValue(descriptor)));
                }
            }
        }

        /// <summary>
        /// The copy shares the descriptor instances, so keys match across both sets. It holds
        /// cloned values where they are ICloneable and starts with no event subscribers.
        /// </summary>
        public IParameterSet Clone()
        {
            return new ParameterSet(
                mDescriptorValueMap.Select(
                    kvp => new KeyValuePair<ParameterDescriptor, object>(kvp.Key, TryCloneValue(kvp.Value))));
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Clone depth is whatever the value's ICloneable.Clone gives; null and non-cloneable
        /// values, such as boxed numbers, come back as the same reference.
        /// </summary>
        private object TryCloneValue(object value)
        {
            var clone = default(object);

            if (value is ICloneable)
            {
                clone = ((ICloneable)value).Clone();
            }
            else
            {
                clone = value;
            }

            return clone;
        }

        private bool SetValueCore(
            ParameterDescriptor descriptor,
            object value,
            bool throwIfNotFound)
        {
            var oldValue = default(object);
            var isChanged = false;

            lock (mLock)
            {
                if (mDescriptorValueMap.ContainsKey(descriptor))
                {
                    oldValue = mDescriptorValueMap[descriptor];
                    // Uses the old value's Equals. A boxed int 5 replaced by another boxed int 5
                    // counts as unchanged, but int 5 replaced by long 5 counts as changed because
                    // Int32.Equals rejects other types. Null to null is unchanged, and null to
                    // anything else is a change.
                    isChanged = oldValue != null ? !oldValue.Equals(value) : (value != null);
                    if (isChanged)
                    {
                        // Raised before the write and inside the lock, so handlers still read the
                        // old value from the set.
                        RaiseParamValueChanging(descriptor, oldValue, value);
                        mDescriptorValueMap[descriptor] = value;
                    }
                }
                else if (throwIfNotFound)
                {
                    throw new ParameterNotFoundException(
                        string.Format("Param {0} not found", descriptor.Name));
                }
            }

            // Raised after the lock is released, so other threads waiting to write aren't blocked
            // while changed-event handlers run.
            if (isChanged)
            {
                RaiseParamValueChanged(descriptor, oldValue, value);
                return true;
            }

            return false;
        }

        private void RaiseParamsAdded(IEnumerable<ParameterDescriptor> descriptors)
        {
            // Copies the delegate to a local so an unsubscribe between the null check and the call
            // can't cause a null reference.
            var handler = ParamsAdded;
            if (handler != null)
            {
                handler(this, new ParamAddedEventArgs(this, descriptors));
            }
        }

        private void RaiseParamsRemoved(IEnumerable<ParameterDescriptor> descriptors)
        {
            var handler = ParamsRemoved;
            if (handler != null)
            {
                handler(this, new ParamRemovedEventArgs(this, descriptors));
            }
        }

        private void RaiseParamValueChanging(ParameterDescriptor descriptor, object oldValue, object newValue)
        {
            var handler = ParamValueChanging;
            if (handler != null)
            {
                handler(this, new ParamValueChangingEventArgs(this, descriptor, oldValue, newValue));
            }
        }

        private void RaiseParamValueChanged(ParameterDescriptor descriptor, object oldValue, object newValue)
        {
            var handler = ParamValueChanged;
            if (handler != null)
            {
                handler(this, new ParamValueChangedEventArgs(this, descriptor, oldValue, newValue));
            }
        }

        #endregion
    }
}
