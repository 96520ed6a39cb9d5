using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Connecter.Services;

namespace Connecter.Composition
{
    /// <summary>
    /// Serves the parts of the application's catalog. While a view model is being created for an
    /// element (SetContextToInject, set by the view model initializers), every part served that
    /// is IContextAware gets that element as its context, so a service learns the view (and so
    /// the window) it works for.
    /// </summary>
    internal class MEFedMVVMExportProvider : ExportProvider, IMEFedMVVMExportProvider
    {
        private readonly CatalogExportProvider mCatalogExportProvider;
        private object mContext;

        public MEFedMVVMExportProvider(ComposablePartCatalog catalog)
        {
            mCatalogExportProvider = new CatalogExportProvider(catalog, true);
            mCatalogExportProvider.ExportsChanging += (s, e) => OnExportsChanging(e);
            mCatalogExportProvider.ExportsChanged += (s, e) => OnExportsChanged(e);
        }

        public ExportProvider SourceProvider
        {
            get { return mCatalogExportProvider.SourceProvider; }
            set { mCatalogExportProvider.SourceProvider = value; }
        }

        public void SetContextToInject(object context)
        {
            mContext = context;
        }

        protected override IEnumerable<Export> GetExportsCore(ImportDefinition definition, AtomicComposition atomicComposition)
        {
            var exports = mCatalogExportProvider.GetExports(definition, atomicComposition);
            var context = mContext;
            if (context == null)
                return exports;

            return exports.Select(export => new Export(export.Definition, () =>
            {
                var value = export.Value;
                (value as IContextAware)?.InjectContext(context);
                return value;
            })).ToArray();
        }
    }
}
