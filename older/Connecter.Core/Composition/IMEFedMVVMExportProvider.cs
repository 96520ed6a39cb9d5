using System.ComponentModel.Composition.Hosting;

namespace Connecter.Composition
{
    public interface IMEFedMVVMExportProvider
    {
        /// <summary>
        /// Sets the object injected into resolved parts, as consumed through IContextAware.
        /// </summary>
        void SetContextToInject(object context);

        /// <summary>
        /// The Export Provider which is the source for the wrapped export provider
        /// </summary>
        ExportProvider SourceProvider { get; set; }
    }
}
