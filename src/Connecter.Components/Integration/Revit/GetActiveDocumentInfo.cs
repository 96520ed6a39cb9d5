/*
 * Empty request type whose response says whether a document is open, with its info.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetActiveDocumentInfo{}

    class GetActiveDocumentInfoResponse
    {
        public bool HasOpenedDocument { get; set; }

        public RevitDocumentInfo DocumentInfo { get; set; }
    }
}
