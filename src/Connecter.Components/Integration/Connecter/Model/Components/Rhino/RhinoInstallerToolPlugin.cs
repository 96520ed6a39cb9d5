/*
 * Exports an integration plugin through MEF; the non-shared policy gives each import its own
 * instance. Initialize loads the Rhino integration settings from the settings manager and then
 * makes sure the component and package directories exist. It returns Keep so the plugin stays
 * loaded. Run offers a two-button dialog, and each button hands the work to the injected Rhino
 * plugin installer.
 */
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;

namespace Connecter.Model.Components.Rhino
{

    [Export(typeof(IIntegrationPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RhinoInstallerToolPlugin : IntegrationPluginBase
    {
        private readonly IFileSystem                    mFileSystem;
        private readonly ISettingsManager               mSettingsManager;
        private readonly IMultiButtonDialog             mMultiButtonDialog;
        private readonly IRhinoPluginInstaller          mRhinoPluginInstaller;

        /// <summary>
        /// MEF supplies all four services when it creates the plugin.
        /// </summary>
        [ImportingConstructor]
        public RhinoInstallerToolPlugin(IFileSystem             fileSystem,
                                        ISettingsManager        settingsManager,
                                        IMultiButtonDialog      multiButtonDialog,
                                        IRhinoPluginInstaller   rhinoPluginInstaller)
            : base("Rhino Integration Installer",
                   PluginAvailability.Enabled,
                   IntegrationPluginGroups.Rhino,
                   110)
        {
            mFileSystem             = fileSystem;
            mSettingsManager        = settingsManager;
            mMultiButtonDialog      = multiButtonDialog;
            mRhinoPluginInstaller   = rhinoPluginInstaller;
        }

        public override PluginInitResult Initialize()
        {
            // This must run before the directory calls below, because they read their paths from
            // RhinoIntegrationSettings.
            RhinoIntegrationSettings.Initialize(mSettingsManager);

            mFileSystem.CreateDirectoryIfNotExists(RhinoIntegrationSettings.ComponentDirectory);
            mFileSystem.CreateDirectoryIfNotExists(RhinoIntegrationSettings.PackageDirectory);

            return PluginInitResult.Keep;
        }

        public override void Run()
        {
            // CloseOnButtonClick makes the dialog close as soon as either choice is made.
            var options = new MultiButtonDialogOptions
            {
                Caption             = "Rhino Integration Installer",
                CloseOnButtonClick  = true,
            };
            options.AddButtons(new ButtonInfo("Automatic install",      AutoInstall),
                               new ButtonInfo("Generate install file",  GenerateInstallFile));

            // Run returns without waiting for the dialog, so the installer call happens later,
            // from the chosen button's handler.
            mMultiButtonDialog.ShowDialogAsync(options);
        }

        private void AutoInstall()
        {
            mRhinoPluginInstaller.AutoInstall();
        }

        private void GenerateInstallFile()
        {
            mRhinoPluginInstaller.GenerateInstallFile();
        }
    }
}
