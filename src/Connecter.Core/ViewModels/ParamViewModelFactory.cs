namespace Connecter.ViewModels
{
    using System;


    /// <summary>
    /// Factory class for instantiating parameter view models based on their value type.
    /// </summary>
    public static class ParamViewModelFactory
    {
        /// <summary>
        /// Creates a view model for the specified parameter descriptor.
        /// </summary>
        /// <param name="paramSet">The set the parameter belongs to.</param>
        /// <param name="descriptor">The descriptor for the parameter.</param>
        /// <returns>The view model for the parameter.</returns>
        public static ParamViewModelBase Create(IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            // Only Bool and Float parameters have editors; every other ParamType falls through to
            // the exception.
            switch (descriptor.Type)
            {
                case ParamType.Bool:
                    return new BoolParamViewModel(paramSet, descriptor);

                case ParamType.Float:
                    return new FloatParamViewModel(paramSet, descriptor);
            }

            // An unhandled type fails loudly instead of returning null, so callers must filter
            // descriptors or catch this.
            throw new NotSupportedException("ParamTypeNotSupported");
        }
    }
}
