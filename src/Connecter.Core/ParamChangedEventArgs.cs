/*
 * Defines the event data for parameters added to or removed from a parameter set. Each type
 * carries the set and the affected descriptors, both fixed in the constructor. The descriptor
 * sequence is stored exactly as passed, so a deferred query given here is evaluated only when a
 * handler enumerates it.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public class ParamAddedEventArgs : EventArgs
    {
        public IParameterSet ParameterSet { get; private set; }

        public IEnumerable<ParameterDescriptor> ParamDescriptors { get; private set; }

        public ParamAddedEventArgs(IParameterSet parameterSet, IEnumerable<ParameterDescriptor> paramDescriptors)
        {
            ParameterSet    = parameterSet; 
            ParamDescriptors = paramDescriptors;
        }
    }

    public class ParamRemovedEventArgs : EventArgs
    {
        public IParameterSet ParameterSet { get; private set; }

        public IEnumerable<ParameterDescriptor> ParamDescriptors { get; private set; }

        public ParamRemovedEventArgs(IParameterSet parameterSet, IEnumerable<ParameterDescriptor> paramDescriptors)
        {
            ParameterSet = parameterSet; 
            ParamDescriptors = paramDescriptors;
        }
    }
}
