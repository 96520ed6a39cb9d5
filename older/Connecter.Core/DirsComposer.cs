/*
 * Builds the MEF part catalog for the application from a set of directories and a set of assembly
 * paths, merged into one AggregateCatalog that InitializeContainer returns. Directory catalogs are
 * added first, then one assembly catalog for each path.
 */
namespace Connecter
{
    using sybelio.Diagnostics.Contract;
    using Connecter.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;

    class DirsComposer : IComposer
    {
        IEnumerable<string> mDirs;
        IEnumerable<string> mAssemblies;

        public DirsComposer(IEnumerable<string> dirs, IEnumerable<string> assemblies)
        {
            mDirs = dirs;
            mAssemblies = assemblies;
        }

        public ComposablePartCatalog InitializeContainer()
        {
            return GetCatalog();
        }

        private AggregateCatalog GetCatalog()
        {
            var aggregateCatalog = new AggregateCatalog();

            foreach (var dir in mDirs)
            {
                // Not guarded: a directory that cannot be opened throws out of
                // InitializeContainer, and no catalog is returned.
                var directoryCatalog = new DirectoryCatalog(dir);
                aggregateCatalog.Catalogs.Add(directoryCatalog);
            }

            foreach (var assembly in mAssemblies)
            {
                // An assembly that fails to load is logged and left out, so the other catalogs
                // still compose.
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(assembly);
                    aggregateCatalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while initializing assembly catalogue for {0}", assembly);
                }
            }

            return aggregateCatalog;
        }

        public IEnumerable<ExportProvider> GetCustomExportProviders()
        {
            // Supplies no extra export providers, returning null rather than an empty sequence.
            return null;
        }
    }
}
