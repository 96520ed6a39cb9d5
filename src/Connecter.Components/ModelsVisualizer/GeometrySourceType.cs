/*
 * Says whether geometry is a built-in preset or custom; BuildIn is the default.
 */
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{
    internal enum GeometrySourceType
    {
        [Description("Preset")]
        BuildIn,
        [Description("Custom")]
        Custom
    }
}
