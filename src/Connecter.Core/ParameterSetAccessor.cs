/*
 * Supplies ParameterSet's constructors. They fill the descriptor map directly through AddRange
 * extension calls instead of the set's own Add methods. No handler can subscribe before
 * construction ends, so none of them raise ParamsAdded. The map already exists when these bodies
 * run, because field initializers execute first.
 */
namespace Connecter
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// Represents the class that encapsulates parameters.
    /// </summary>
    public partial class ParameterSet: IParameterSet
    {
        #region Construction

        public ParameterSet()
        {
        }

        public ParameterSet(params ParameterDescriptor[] descriptors)
        {
            mDescriptorValueMap.AddRange<ParameterDescriptor, object>(descriptors, null);
        }

        public ParameterSet(params KeyValuePair<ParameterDescriptor, object>[] descriptorValuePairs)
        {
            mDescriptorValueMap.AddRange<ParameterDescriptor, object>(descriptorValuePairs);
        }

        public ParameterSet(IEnumerable<KeyValuePair<ParameterDescriptor, object>> descriptorValuePairs)
        {
            mDescriptorValueMap.AddRange<ParameterDescriptor, object>(descriptorValuePairs);
        }

        #endregion
    }
}
