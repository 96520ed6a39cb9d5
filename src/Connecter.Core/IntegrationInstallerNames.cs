namespace Connecter
{
    /// <summary>
    /// A class used for storing the names of the installers
    /// </summary>
    public static class IntegrationInstallerNames
    {
        /// <summary>
        /// Display names of the integration installers for each host application.
        /// </summary>
        public const string Rhino = "Rhino Integration Installer";
        public const string Revit = "Revit Integration Installer";
        public const string Blender = "Blender Integration Installer";
        public const string MaxPlugin = "3ds Max Integration Installer";
        public const string Cinema4D = "Cinema4D Integration Installer";
        public const string UnrealEngine = "Unreal Engine Integration Installer";

    }
}
