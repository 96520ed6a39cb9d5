/*
 * PBR workflow: none, metallic/roughness or specular/glossiness. None has no Description
 * attribute.
 */
namespace Connecter
{
    public enum PbrWorkflowType
    {
        None,
        [System.ComponentModel.Description("Metallic / Roughness")]
        MetallicRoughness,
        [System.ComponentModel.Description("Specular / Glossiness")]
        SpecularGlossiness
    }
}
