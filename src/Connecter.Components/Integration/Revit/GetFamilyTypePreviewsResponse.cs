/*
 * Response carrying an array of FamilyTypePreviewDTO values, like GetFamilyTypesPreviewsResponse.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyTypePreviewsResponse
    {
        public FamilyTypePreviewDTO[] Previews { get; set; }
    }
}
