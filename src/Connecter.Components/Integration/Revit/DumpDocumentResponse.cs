/*
 * Has only an empty constructor, so an instance carries no data.
 */
namespace Connecter.Components.Integration.Revit
{
    public class DumpDocumentResponse
    {
        public DumpDocumentResponse()
        {
        }
    }
}
