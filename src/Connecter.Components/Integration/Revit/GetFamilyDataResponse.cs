/*
 * Response that carries family types as an array of FamilyTypeDTO.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyDataResponse
    {
        public FamilyTypeDTO[] FamilyTypes { get; set; }
    }
}
