/*
 * Built-in preview geometries; Cube's Description reads "Box", so attribute text and member name
 * differ.
 */
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{                                        
    internal enum BuildInGeometryType
    {
        [Description("Sphere")]
        Sphere,
        [Description("Box")]
        Cube ,
        [Description("Connecter Shader Ball")]
        ConnecterShaderball,
    }
}
