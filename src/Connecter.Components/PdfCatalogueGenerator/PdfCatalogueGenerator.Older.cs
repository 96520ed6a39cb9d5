/*
 * Produces a PDF catalogue of the given items by building a GeneratePdfCatalogueAction from the
 * injected previews manager, a fresh type resolver and the caller's cancellation token, then
 * awaiting it. MEF exports it as IPdfCatalogueGenerator with a shared creation policy, so one
 * instance per container serves every caller.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.PdfCatalogueGenerator
{
    [Export(typeof(IPdfCatalogueGenerator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PdfCatalogueGenerator : IPdfCatalogueGenerator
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
            // A new type resolver is created on each call, so no resolver state carries over from
            // one catalogue to the next.
            var action = new GeneratePdfCatalogueAction(mItemPreviewsManager, mTypeSystem.CreateTypeResolver(), cancellation, new GeneratePdfCatalogueActionParams(items, configuration));
            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
