/*
 * Contract that asynchronously builds a PDF catalogue from a read-only list of items and a
 * configuration, and accepts a cancellation token.
 */
namespace Connecter.Components.PdfCatalogueGenerator
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Connecter.Model;
    using Connecter.Model.BusinessObjects;

    public interface IPdfCatalogueGenerator
    {
        Task GenerateCatalogueAsync(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration, CancellationToken cancellation);
    }
}
