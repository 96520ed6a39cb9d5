/*
 * Carries one material file path and an array of material parameter objects; the parameterless
 * constructor leaves both null, while the other stores both arguments unchanged.
 */
namespace Connecter.Components.Integration.Revit
{
    public class CreateMaterial
    {
        public string MaterialFileFullPath { get; set; }
        public Connecter.Model.CreateMaterialInRevitParams[] Materials { get; set; }

        public CreateMaterial()
        {
        }

        public CreateMaterial(string materialFileFullPath, Connecter.Model.CreateMaterialInRevitParams[] materials)
        {
            MaterialFileFullPath = materialFileFullPath;
            Materials = materials;
        }
    }
}
