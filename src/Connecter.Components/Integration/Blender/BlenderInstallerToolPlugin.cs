/*
 * Offers a menu-driven installer for the Blender integration, exported through MEF as a non-shared
 * integration plugin. Run opens a multi-button dialog with two action buttons. One runs the
 * installer as it is. The other lets the user pick a package file, reads its bytes and hands them
 * to the installer before installing. Any exception escaping this flow is caught in Run and logged
 * rather than propagated.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Blender
{
  [Export(typeof (IIntegrationPlugin)),
   PartCreationPolicy(CreationPolicy.NonShared)]
  class BlenderInstallerToolPlugin : IntegrationPluginBase
  {
    private readonly IFileSystem mFileSystem;
    private readonly IBlenderPluginInstaller mInstaller;
    private readonly IMultiButtonDialog mMultiButtonDialog;
    private readonly IFileBrowserDialog mFileBrowserDialog;

    /// <summary>
    /// The services come from the MEF container, and the base receives the display name, enabled
    /// availability, the Blender group and a priority of 100.
    /// </summary>
    [ImportingConstructor]
    public BlenderInstallerToolPlugin(IFileSystem fileSystem, 
      IMultiButtonDialog multiButtonDialog, IFileBrowserDialog fileBrowserDialog,
      IBlenderPluginInstaller installer) :
      base(
        "Blender Integration Installer", PluginAvailability.Enabled,
        IntegrationPluginGroups.Blender, 100.0D)
    {
      mFileSystem = fileSystem;
      mInstaller = installer;
      mMultiButtonDialog = multiButtonDialog;
      mFileBrowserDialog = fileBrowserDialog;
    }

    /// <summary>
    /// Run is async void, so callers cannot await it; this try/catch is the only place where
    /// failures from the dialog or the install steps are observed.
    /// </summary>
    public override async void Run()
    {
      try
      {
        await ShowActionsDialogAsync().ConfigureAwait(false);
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while installing Blender plugin");
      }
    }

    private async Task ShowActionsDialogAsync()
    {
      var options = new MultiButtonDialogOptions
      {
        Caption = "Blender Integration Installer",
        CloseOnButtonClick = true
      };

      // Each action button wraps a task-returning method in a lambda, and CloseOnButtonClick asks
      // the dialog to close once any button is clicked.
      options.AddButtons(new ButtonInfo("Get plugin", () => GetPluginAsync()));
      options.AddButtons(new ButtonInfo("Install from package", () => InstallFromPackageAsync()));
      options.AddButton("Exit");

      await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);
    }

    private Task GetPluginAsync()
    {
      return mInstaller.InstallAsync();
    }

    private async Task InstallFromPackageAsync()
    {
      var packageFilter = DialogFilesFilter.ForExtension(".cntrbpkg");
      var packageFile = await mFileBrowserDialog.BrowseForFileAsync(packageFilter)
        .ConfigureAwait(false);

      // A null or empty path skips both the read and the install, so nothing changes on the
      // installer.
      if (packageFile.IsNotNullOrEmpty())
      {
        var fileBytes = await mFileSystem.ReadFileBytesAsync(packageFile)
          .ConfigureAwait(false);

        await InstallFromBytesAsync(fileBytes).ConfigureAwait(false);
      }
    }

    private async Task InstallFromBytesAsync(byte[] fileBytes)
    {
      // The package bytes are applied first and only then installed; GetPluginAsync runs the same
      // install without this update step.
      await mInstaller.UpdatePackageAsync(fileBytes).ConfigureAwait(false);
      await mInstaller.InstallAsync().ConfigureAwait(false);
    }
  }
}
