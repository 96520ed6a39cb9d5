using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Windows;

namespace Connecter.Composition
{
    /// <summary>
    /// Supplies the MEF catalog and any extra export providers for building the container.
    /// </summary>
    public interface IComposer
    {
        ComposablePartCatalog InitializeContainer();

        IEnumerable<ExportProvider> GetCustomExportProviders();
    }
}
