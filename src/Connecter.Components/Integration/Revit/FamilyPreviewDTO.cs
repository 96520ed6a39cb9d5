/*
 * Holds the full path to a family's preview, and nothing else.
 */
namespace Connecter.Components.Integration.Revit
{
    class FamilyPreviewDTO
    {
        public string PreviewFullPath { get; set; }
    }
}
