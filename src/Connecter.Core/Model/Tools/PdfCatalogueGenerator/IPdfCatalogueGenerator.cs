/*
 * Asynchronously writes a PDF catalogue for a read-only list of items, using a configuration and
 * cancellable through a CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;


namespace Connecter.Model.Tools.PdfCatalogueGenerator
{
  public interface IPdfCatalogueGenerator
  {
    Task GenerateCatalogueAsync(IReadOnlyList<IBaseItem> items, PdfGenerationConfiguration configuration,
      CancellationToken cancellation);
  }
}
