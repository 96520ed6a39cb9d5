using System;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// Fixed identifiers of the Revit integration, like the other hosts' settings classes.
    /// </summary>
    static class RevitSettings
    {
        /// <summary>
        /// The Revit add-in registers its client sessions under this id; the sessions of other
        /// hosts are told apart by theirs.
        /// </summary>
        public static readonly Guid CliendGuid = Guid.Parse("5d0f9a4e-3b7c-4f1e-9c2a-8e6b1d7a4c30");
        /// <summary>
        /// The integration plug-in id the installer reports.
        /// </summary>
        public static readonly Guid PluginGuid = Guid.Parse("b2e4c6a8-1f3d-4a5b-8c7e-9d0f2a4b6c81");
        public const string RevitInstallerToolPluginLocationInUI = "To update go to Integrations -> " + IntegrationInstallerNames.Revit;
    }
}
