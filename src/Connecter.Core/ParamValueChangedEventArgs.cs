/*
 * Defines two event data types with identical content, ParamValueChangingEventArgs and
 * ParamValueChangedEventArgs. Each holds the parameter set, the descriptor, and the old and new
 * values as objects, all set once in the constructor.
 */
using System;

namespace Connecter
{
    public class ParamValueChangingEventArgs : EventArgs
    {
        public IParameterSet ParameterSet { get; private set; }

        public ParameterDescriptor ParamDescriptor { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        public ParamValueChangingEventArgs(IParameterSet parameterSet, ParameterDescriptor descriptor, object oldValue, object newValue)
        {
            ParameterSet    = parameterSet; 
            ParamDescriptor = descriptor; 
            OldValue        = oldValue; 
            NewValue        = newValue;
        }

        public T OldValueAs<T>()
        {
            // This is a plain cast. A value of another type throws InvalidCastException, and a
            // null value with a value-type T throws NullReferenceException.
            return (T)OldValue;
        }

        public T NewValueAs<T>()
        {
            return (T)NewValue;
        }
    }

    public class ParamValueChangedEventArgs : EventArgs
    {
        public IParameterSet ParameterSet { get; private set; }

        public ParameterDescriptor ParamDescriptor { get; private set; }

        public object OldValue { get; private set; }
        
        public object NewValue { get; private set; }

        public ParamValueChangedEventArgs(IParameterSet parameterSet, ParameterDescriptor descriptor, object oldValue, object newValue)
        {
            ParameterSet = parameterSet;
            ParamDescriptor = descriptor;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValueAs<T>()
        {
            // Casts the same way as the other type. For example, OldValueAs<int>() on a boxed 5
            // returns 5, but OldValueAs<long>() on the same value throws.
            return (T)OldValue;
        }

        public T NewValueAs<T>()
        {
            return (T)NewValue;
        }
    }
}
