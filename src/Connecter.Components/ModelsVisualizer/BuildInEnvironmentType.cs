/*
 * Built-in environment presets whose DescriptionAttribute gives a numbered label, not the member
 * name; declaration order 0 to 4 matches "Preset 1" to "Preset 5".
 */
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{                                        
    internal enum BuildInEnvironmentType
    {
        [Description("Preset 1")]
        Studio,
        [Description("Preset 2")]
        Ballroom,
        [Description("Preset 3")]
        GreenwichPark,
        [Description("Preset 4")]
        ModernBuildingsNight,
        [Description("Preset 5")]
        PiazzaSanMarco,
    }
}
