/*
 * Provides PDF catalogue generation as a shared MEF part. Each call builds a new action from the
 * previews manager, a type resolver over the type system, the caller's cancellation token, and the
 * items with their configuration, then awaits that action.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Tools.PdfCatalogueGenerator
{
    /// <summary>
    /// Shared gives every importer one instance; it keeps only readonly references and creates a
    /// new action per call.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPdfCatalogueGenerator))]
    class PdfCatalogueGenerator : IPdfCatalogueGenerator
    {
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        [ImportingConstructor]
        public PdfCatalogueGenerator(IItemTypeSystem typeSystem, IItemPreviewsManager itemPreviewsManager)
        {
            mTypeSystem = typeSystem;
            mItemPreviewsManager = itemPreviewsManager;
        }

        public async Task GenerateCatalogueAsync(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration, CancellationToken cancellation)
        {
            var action = new GeneratePdfCatalogueAction(mItemPreviewsManager, new ItemTypeResolver(mTypeSystem), cancellation, new GeneratePdfCatalogueActionParams(items, configuration));
            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context, for example the UI thread.
            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
