/*
 * Pairs a family type name with the full path of its preview.
 */
namespace Connecter.Components.Integration.Revit
{
    class FamilyTypePreviewDTO
    {
        public string FamilyTypeName { get; set; }
        public string PreviewFullPath { get; set; }
    }
}
