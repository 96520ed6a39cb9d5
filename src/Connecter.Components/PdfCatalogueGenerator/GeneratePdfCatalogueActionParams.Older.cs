/*
 * Bundles the item list and the generation configuration for the catalogue action, set once by the
 * constructor and read-only afterwards.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Components.PdfCatalogueGenerator
{
	internal class GeneratePdfCatalogueActionParams
	{
		public IReadOnlyList<IBaseItem> Items { get; private set; }

		public PdfGenerationConfiguration Configuration { get; private set; }

		public GeneratePdfCatalogueActionParams(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration)
		{
			this.Items = items;
			this.Configuration = configuration;
		}
	}
}
