/*
 * Wraps a single dump settings object, which stays null unless passed to the second constructor or
 * set later.
 */
namespace Connecter.Components.Integration.Revit
{
    public class DumpDocument
    {
        public Connecter.Model.DumpRevitElementsSettings Settings { get; set; }

        public DumpDocument()
        {
        }

        public DumpDocument(Connecter.Model.DumpRevitElementsSettings settings)
        {
            Settings = settings;
        }
    }
}
