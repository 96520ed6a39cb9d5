/*
 * Contract for a set of parameter values keyed by ParameterDescriptor. It has events for
 * parameters being added or removed and for a value about to change and after it changed. Get and
 * Set each come with a Try form that returns bool. SyncWith works against another set, and Clone
 * returns a new IParameterSet.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter
{
    public interface IParameterSet
    {
        IEnumerable<ParameterDescriptor> Descriptors { get; }
        int ParametersCount { get; }
        event ParamsAddedEventHandler ParamsAdded;
        event ParamsRemovedEventHandler ParamsRemoved;
        event ParamValueChangingEventHandler ParamValueChanging;
        event ParamValueChangedEventHandler ParamValueChanged;

        object GetValue(ParameterDescriptor descriptor);
        bool TryGetValue(ParameterDescriptor descriptor, out object value);

        void SetValue(ParameterDescriptor descriptor, object value);
        bool TrySetValue(ParameterDescriptor descriptor, object value);

        void SyncWith(IParameterSet other);

        IParameterSet Clone();
    }
}
