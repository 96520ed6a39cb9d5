using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.IO;

namespace Connecter.Composition
{
    /// <summary>
    /// Design-time catalog built only from assemblies already loaded into the app domain.
    /// </summary>
    internal class DefaultDesignTimeComposer : IComposer
    {
        public ComposablePartCatalog InitializeContainer()
        {
            return GetCatalog();
        }

        private AggregateCatalog GetCatalog()
        {
            var catalog = new AggregateCatalog();

            var assemblies = new Dictionary<string, AssemblyCatalog>();

            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToArray();
            // The prefix test is case- and culture-sensitive, so "SybeLio.X" is left out.
            var sybeLioModules = currentAssemblies.Where(a => a.GetName().Name.StartsWith( "sybelio."));
            //we are going to filter assemblies that have our nuget package on them! and add it to our Aggregate catalog
            foreach (var module in sybeLioModules.Select(a => new AssemblyCatalog(a)))
            {
                AssemblyCatalog existingAssembly;

                //if the assembly already exists in the assemblies collection, we will check dll last acces date and if it is newer than the old one, we will replace it.
                if (assemblies.TryGetValue(module.Assembly.FullName,out existingAssembly))
                {
                    var existingDate = File.GetLastAccessTime(existingAssembly.Assembly.Location);
                    var newDate = File.GetLastAccessTime(module.Assembly.Location);

                    if(newDate > existingDate)
                        assemblies[module.Assembly.FullName] = module;
                }
                else
                    assemblies[module.Assembly.FullName] = module;
            }

            // Only the deduplicated catalogs are returned.
            return new AggregateCatalog(assemblies.Values);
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
