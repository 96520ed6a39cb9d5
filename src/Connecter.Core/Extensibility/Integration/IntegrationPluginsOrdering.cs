using System;

namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// Sort keys for integration tool entries; the gaps leave room to add entries without
    /// renumbering.
    /// </summary>
    public static class IntegrationPluginsOrdering
    {
        public const Double MaxPluginInstallerToolPlugin = 80;
        public const Double ManageMaxDedicatedInstanceToolPlugin = 85;
        
        // Cinema4D
        public const Double Cinema4DToolPlugin = 90;
        public const Double ManageCinema4DDedicatedInstanceToolPlugin = 95;

        // Blender
        public const Double BlenderInstallerToolPlugin = 100;

        // Rhino
        public const Double RhinoInstallerToolPlugin = 110;
        
        // Revit
        public const Double RevitInstallerToolPlugin = 115;
        public const Double ManageRevitDedicatedInstanceToolPlugin = 125;

        public const Double UnrealEngine = 135;
    }
}
