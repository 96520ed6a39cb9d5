using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Windows;
using Connecter.Common;

namespace Connecter.Composition
{
    /// <summary>
    /// Holds the application's container, built from a composer's catalog and export providers.
    /// Services exported for the other environment (design time or run time) are left out. The
    /// custom export providers get the element a view model is being created for as their context.
    /// </summary>
    internal class MEFedMVVMResolver
    {
        private readonly IEnumerable<IMEFedMVVMExportProvider> mContextAwareProviders;

        public CompositionContainer Container { get; private set; }

        public MEFedMVVMResolver(IComposer composer, bool isDesignTime)
        {
            var catalog = new FilteredCatalog(composer.InitializeContainer(),
                                              part => IsForEnvironment(part, isDesignTime));

            var providers = (composer.GetCustomExportProviders() ?? Enumerable.Empty<ExportProvider>()).ToArray();

            // The catalog's parts are served through the provider that hands IContextAware
            // services the element their view model is created for.
            var catalogProvider = new MEFedMVVMExportProvider(catalog);
            Container = new CompositionContainer(new ExportProvider[] { catalogProvider }.Concat(providers).ToArray());

            // Providers that compose from the container itself are pointed back at it.
            mContextAwareProviders = new IMEFedMVVMExportProvider[] { catalogProvider }.Concat(providers.OfType<IMEFedMVVMExportProvider>()).ToArray();
            foreach (var provider in mContextAwareProviders)
                provider.SourceProvider = Container;
        }

        public void SetContextToExportProvider(object context)
        {
            foreach (var provider in mContextAwareProviders)
                provider.SetContextToInject(context);
        }

        public object GetExportedValue(Export export)
        {
            return export.Value;
        }

        /// <summary>
        /// The view model exported under the name, or null when none is.
        /// </summary>
        public Export GetViewModelExport(string name, CreationPolicy creationPolicy)
        {
            var definition = new ContractBasedImportDefinition(
                ExportViewModel.ViewModelContractName,
                null,
                new KeyValuePair<string, Type>[0],
                ImportCardinality.ZeroOrMore,
                false,
                false,
                creationPolicy);

            return Container.GetExports(definition)
                            .FirstOrDefault(e => e.Metadata.ContainsKey("Name") && (string)e.Metadata["Name"] == name);
        }

        public void SatisfyImports(object obj, FrameworkElement context)
        {
            SetContextToExportProvider(context);
            try
            {
                Container.SatisfyImportsOnce(obj);
            }
            finally
            {
                SetContextToExportProvider(null);
            }
        }

        private static bool IsForEnvironment(ComposablePartDefinition part, bool isDesignTime)
        {
            foreach (var export in part.ExportDefinitions)
            {
                object value;
                if (export.Metadata.TryGetValue("ServiceType", out value) && value is ServiceType)
                {
                    var serviceType = (ServiceType)value;
                    if (serviceType == ServiceType.Runtime && isDesignTime) return false;
                    if (serviceType == ServiceType.DesignTime && !isDesignTime) return false;
                }
            }
            return true;
        }
    }
}
