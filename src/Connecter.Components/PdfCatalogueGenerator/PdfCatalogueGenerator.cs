/*
 * Serves IPdfCatalogueGenerator requests: each GenerateCatalogueAsync call wraps the items and
 * configuration in a parameters object, builds a GeneratePdfCatalogueAction with the previews
 * manager, a newly created type resolver and the cancellation token, and awaits its execution.
 * Both dependencies arrive through the MEF importing constructor and are only read afterwards, so
 * concurrent calls on the shared instance use the same ones.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using UnhandledExceptionEventArgs = System.UnhandledExceptionEventArgs;

namespace Connecter.Components.PdfCatalogueGenerator
{
    /// <summary>
    /// Responsible for generation PDF catalogues of items
    /// </summary>
    [Export(typeof(IPdfCatalogueGenerator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PdfCatalogueGenerator : IPdfCatalogueGenerator
    {
        //Private Members
        private readonly Connecter.Model.IItemTypeSystem mTypeSystem;
        private readonly Connecter.Model.IItemPreviewsManager mItemPreviewsManager;

        #region Constructor

        [ImportingConstructor]
        public PdfCatalogueGenerator(Connecter.Model.IItemTypeSystem typeSystem, Connecter.Model.IItemPreviewsManager itemPreviewsManager)
        {
            mTypeSystem = typeSystem;
            mItemPreviewsManager = itemPreviewsManager;
        }

        #endregion
       
        #region Methods

        public async Task GenerateCatalogueAsync(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration, 
            CancellationToken cancellation)
        {
            var catalogueActionParams = new GeneratePdfCatalogueActionParams(items, configuration);
            // The type resolver is created per call rather than stored, so each catalogue action
            // gets its own.
            var catalogueAction = new GeneratePdfCatalogueAction(mItemPreviewsManager,
                mTypeSystem.CreateTypeResolver(), cancellation,
                catalogueActionParams);
            // ConfigureAwait(false) lets the rest of the method resume off the caller's
            // synchronization context; nothing after the await needs that context.
            await catalogueAction.ExecuteAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
