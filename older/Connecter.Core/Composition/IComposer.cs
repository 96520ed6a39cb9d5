using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace Connecter.Composition
{
	/// <summary>
	/// Component that describes the composition container.
	/// </summary>
	public interface IComposer
    {
        /// <summary>
        /// Creates a catalog with all the parts that the container will use in order
        /// to instantiate objects. This method should schedule the export of the 
        /// container itself so that the bootstrapper can ask the container itself for objects.
        /// </summary>
        /// <returns>The catalog of parts for the application.</returns>
        ComposablePartCatalog InitializeContainer();

		/// <summary>
		/// Extra export providers registered alongside the catalog from InitializeContainer.
		/// </summary>
		IEnumerable<ExportProvider> GetCustomExportProviders();
    }
}
