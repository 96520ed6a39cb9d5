using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Collections.Generic;

namespace Connecter.Composition
{
    /// <summary>
    /// Runtime catalog made of every *.dll directly in the application base directory. Subfolders
    /// are not searched.
    /// </summary>
    internal class DefaultRuntimeComposer : IComposer
    {
        public ComposablePartCatalog InitializeContainer()
        {
            return GetCatalog();
        }

        private AggregateCatalog GetCatalog()
        {
            var catalog = new AggregateCatalog();

            //we will use current project's bin folder, adding all *.dlls will satisfy all imports on MEF side.
            var thisAppDllCatalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory);
            catalog.Catalogs.Add(thisAppDllCatalog);

            return catalog;
        }

        /// <summary>
        /// Null means no extra export providers are supplied.
        /// </summary>
        public IEnumerable<ExportProvider> GetCustomExportProviders()
        {
            return null;
        }

    }
}
