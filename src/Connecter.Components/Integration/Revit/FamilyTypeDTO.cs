/*
 * Carries one family type: its integer ID, name and parameter array.
 */
namespace Connecter.Components.Integration.Revit
{
    class FamilyTypeDTO
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public ParameterDTO[] Parameters { get; set; }
    }
}
