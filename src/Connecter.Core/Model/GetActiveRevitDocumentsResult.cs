/*
 * Wraps the collection of Revit documents reported as active.
 */
using System.Collections.Generic;

namespace Connecter.Model
{
  public class GetActiveRevitDocumentsResult
  {
    public IEnumerable<RevitDocumentDetails> ActiveDocuments { get; private set; }

    public GetActiveRevitDocumentsResult(IEnumerable<RevitDocumentDetails> activeDocuments)
    {
      ActiveDocuments = activeDocuments;
    }
  }
}
