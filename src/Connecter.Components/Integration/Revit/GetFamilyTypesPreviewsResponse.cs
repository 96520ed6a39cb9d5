/*
 * Response carrying an array of FamilyTypePreviewDTO values, like GetFamilyTypePreviewsResponse.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyTypesPreviewsResponse
    {
        public FamilyTypePreviewDTO[] Previews { get; set; }
    }
}
