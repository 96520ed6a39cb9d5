/*
 * Internal response carrying an array of FamilyPreviewDTO values.
 */
namespace Connecter.Components.Integration.Revit
{
    internal class GetFamilyPreviewsResponse
    {
        public FamilyPreviewDTO[] Previews { get; set; }
    }
}
