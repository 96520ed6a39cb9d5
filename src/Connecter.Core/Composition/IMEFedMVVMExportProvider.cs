using System;
using System.ComponentModel.Composition.Hosting;

namespace Connecter.Composition
{
    /// <summary>
    /// Interface for custom MEF2MVVM providers.
    /// An export provider can be used to retrieve the parts of a composition.
    /// </summary>
    public interface IMEFedMVVMExportProvider
    {
        /// <remarks>
        /// This method is called in order to pass the context to the MEF2MVVM provider, after MEF initialization.
        /// </remarks>
        void SetContextToInject(Object context);

        /// <summary>
        /// The provider this one resolves parts from; it is settable, so it can be assigned after
        /// construction.
        /// </summary>
        ExportProvider SourceProvider { get; set; }
    }
}
