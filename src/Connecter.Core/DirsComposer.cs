/*
 * Builds a MEF AggregateCatalog for the composition container from two sources: one
 * DirectoryCatalog per module directory and one AssemblyCatalog per assembly path. Both sequences
 * are stored as given and enumerated again on each InitializeContainer call, so each call returns
 * a new catalog.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System;
using Connecter.Composition;
using sybelio.Diagnostics;

namespace Connecter
{
    class DirsComposer : IComposer
    {
        private IEnumerable<string> mDirs;
        private IEnumerable<string> mAssemblies;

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
            var catalog = new AggregateCatalog();

            foreach (var moduleDir in mDirs)
            {
                var directoryCatalog = new DirectoryCatalog(moduleDir);

                catalog.Catalogs.Add(directoryCatalog);
            }

            foreach (var assembly in mAssemblies)
            {
                // An assembly path that cannot be loaded, such as a lib DLL that is not present,
                // is logged and skipped so the remaining assemblies still compose; exceptions from
                // a DirectoryCatalog are not caught and reach the caller.
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(assembly);

                    catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while initializing assembly catalogue for {0}", assembly);
                }
            }

            return catalog;
        }

        public IEnumerable<ExportProvider> GetCustomExportProviders()
        {
            return null;
        }
    }
}
