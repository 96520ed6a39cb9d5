/*
 * Shading modes, each carrying a Description attribute whose text equals its member name.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System.ComponentModel;

    public enum ShadingMode
    {
        [Description("Smooth")]
        Smooth,

        [Description("Flat")]
        Flat,

        [Description("Wireframe")]
        Wireframe
    }
}
