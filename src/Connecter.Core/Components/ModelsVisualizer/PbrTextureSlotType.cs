using Connecter.Model;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Several members are synonyms, such as Diffuse and BaseColor, or Height and Displacement.
    /// Code mapping files to slots must treat each pair alike.
    /// </summary>
    public enum PbrTextureSlotType
    {
        Unknown,
        Diffuse,        // A basic color texture
        BaseColor,      // Another term for diffuse/albedo
        Specular,       // Reflective properties (used in older workflows)
        Normal,         // Surface normal mapping
        Bump,           // Bump mapping for surface detail
        Displacement,   // Displacement mapping for geometry modification
        Height,         // Another term for displacement
        Opacity,        // Transparency map
        Glossiness,     // Reflectivity (used in specular/glossiness workflow)
        Roughness,      // Surface roughness (used in metallic/roughness workflow)
        Metallic,        // Metallic property (used in metallic/roughness workflow)
        AmbientOcclusion,   // Ambient occlusion map
        Depth               // Depth of detail values found in the height maps of PBR materials
    }

    /// <summary>
    /// Selects the metallic/roughness or the specular/glossiness slot set.
    /// </summary>
    public enum PbrWorkflowType
    {
        MetallicRoughness,
        SpecularGlossiness
    }

    public interface IPbrMaterialSlot
    {
        /// <summary>
        /// The type of texture.
        /// </summary>
        PbrTextureSlotType SlotType { get; }

        /// <summary>
        /// The file path of the texture.
        /// </summary>
        FilePath MapFilePath { get; }
    }
}
