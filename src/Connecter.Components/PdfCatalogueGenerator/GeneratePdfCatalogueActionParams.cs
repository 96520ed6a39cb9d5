/*
 * Bundles the item list and the PDF configuration given to the catalogue action's constructor;
 * both are set once in this constructor and are read-only outside the class.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Components.PdfCatalogueGenerator
{
    class GeneratePdfCatalogueActionParams
    {
        public IReadOnlyList<IBaseItem> Items
        {
            get;
            private set;
        }

        public PdfGenerationConfiguration Configuration
        {
            get;
            private set;
        }

        public GeneratePdfCatalogueActionParams(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration)
        {
            Items = items;
            Configuration = configuration;
        }
    }
}
