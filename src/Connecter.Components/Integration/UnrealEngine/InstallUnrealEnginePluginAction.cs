/*
 * Installs an Unreal Engine plugin package into local engine installations. ExecuteAsync finds the
 * installations, reads plugins from the package bytes in the params, and keeps only plugins whose
 * target engine version matches an installed one. If there are no installations, or no plugins are
 * left after that filter, it shows an error and stops. Otherwise a selection step picks the only
 * plugin, or asks the user to choose. Each chosen plugin is handed to a separate
 * InstallPluginAction, and any exception along the way is logged rather than rethrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Services;

namespace Connecter.Components.Integration.UnrealEngine
{
  internal class InstallUnrealEnginePluginAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IMessageDialog mMessageDialog;
    private readonly ISettingsManager mSettingsManager;
    private readonly IMultiButtonDialog mMultiButtonDialog;
    private readonly IFolderBrowserDialog mFolderBrowserDialog;
    private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    private readonly UnrealEngineSettingsProvider mSettingsProvider;
    /// <summary>
    /// Holds the raw package bytes that ExecuteAsync reads the plugin list from.
    /// </summary>
    private readonly InstallUnrealEnginePluginActionParams mParams;

    public InstallUnrealEnginePluginAction
      (IFileSystem fileSystem, IMessageDialog messageDialog, ISettingsManager settingsManager,
      IFolderBrowserDialog folderBrowserDialog,
      IMultiButtonDialog multiButtonDialog, IPopupNotificationsQueue popupNotificationsQueue, UnrealEngineSettingsProvider settingsProvider,
      InstallUnrealEnginePluginActionParams prms)
    {
      mFileSystem = fileSystem;
      mMessageDialog = messageDialog;
      mSettingsManager = settingsManager;
      mFolderBrowserDialog = folderBrowserDialog;
      mMultiButtonDialog = multiButtonDialog;
      mPopupNotificationsQueue = popupNotificationsQueue;
      mSettingsProvider = settingsProvider;
      mParams = prms;
    }

    public async Task ExecuteAsync()
    {
      try
      {
        var unrealInstallations = await UnrealEngineInstallationsProvider
          .GetInstallationsAsync()
          .ConfigureAwait(false);
        if (unrealInstallations.IsEmpty())
        {
          await mMessageDialog.ShowErrorAsync("No Unreal Engine installations found").ConfigureAwait(false);
          return;
        }

        var plugins = await UnrealEnginePluginPackageReader.ReadAsync(mParams.PackageBytes).ConfigureAwait(false);

        // Example: with installations 5.1 and 5.3 and a package holding plugins for 5.1, 5.2 and
        // 5.3, only the 5.1 and 5.3 plugins remain; ToArray fixes the list so its Count can be
        // used during selection.
        var pluginsToInstall = plugins
          .Where(i => unrealInstallations.Any(p => p.Version == i.TargetEngineVersion)).ToArray();
        if(pluginsToInstall.IsEmpty())
        {
          await mMessageDialog.ShowErrorAsync("No plugins available for the installed Engine versions").ConfigureAwait(false);
          return;
        }

        await SelectAndInstallPluginAsync(pluginsToInstall).ConfigureAwait(false);
      }
      catch (System.Exception ex)
      {
        // Catching here means callers always see the task complete normally, even when reading the
        // package or an install step fails.
        Log.Error(ex, "Error while installing plugin");
      }
    }

    private async Task SelectAndInstallPluginAsync(IReadOnlyList<UnrealEnginePluginData> plugins)
    {
      var installations = await SelectInstallationsAsync(plugins).ConfigureAwait(false);
      // Plugins are installed one after another, with each install awaited before the next starts.
      foreach (var pluginData in installations)
      {
        await InstallPluginAsync(pluginData).ConfigureAwait(false);
      }
    }

    private async Task InstallPluginAsync(UnrealEnginePluginData pluginData)
    {
      // Every plugin is installed in Auto mode, with existing files overwritten.
      var pluginInfoParams = new InstallPluginActionParams(
        pluginData, PluginInstallMode.Auto,
        PluginExtractionOptions.OverwriteExisingFiles,
        PluginInstallFailureMode.None
      );
      // A new folder locator is built for each plugin from its own target engine version, so the
      // folder lookup matches that plugin's engine.
      var action = new InstallPluginAction(mFileSystem, mMessageDialog, mSettingsManager, mFolderBrowserDialog,
        new UnrealEnginePluginFolderLocator(pluginData.TargetEngineVersion),
        mPopupNotificationsQueue, mSettingsProvider,
        new UnealEnginIInstallationNotificatonsProvider(), new UnrealEginePluginsFolderValidator(), pluginInfoParams);
      await action.ExecuteAsync().ConfigureAwait(false);
    }

    private async Task<IEnumerable<UnrealEnginePluginData>> SelectInstallationsAsync(IReadOnlyList<UnrealEnginePluginData> plugins)
    {
      IEnumerable<UnrealEnginePluginData> result = null;
      // With exactly one matching plugin, no dialog is shown and that plugin is installed
      // directly.
      if (plugins.Count == 1)
      {
        result = new[] { plugins.First() };
      }
      else
      {
        result = await AskTheUserToSelectSpecificVersionAsync(plugins).ConfigureAwait(false);
      }
      return result;
    }

    private async Task<IEnumerable<UnrealEnginePluginData>> AskTheUserToSelectSpecificVersionAsync(IReadOnlyList<UnrealEnginePluginData> plugins)
    {
      IEnumerable<UnrealEnginePluginData> result = null;
      var dialogOptions = new MultiButtonDialogOptions("Select engine version", true);
      // Adds one button per plugin, labelled with its engine version; clicking it sets the result
      // to that single plugin, while the extra "Install to all" button sets it to the whole list.
      foreach (var pluginData in plugins)
        dialogOptions.AddButton(pluginData.TargetEngineVersion.ToDisplayString(), () => result = new UnrealEnginePluginData[] { pluginData });
      dialogOptions.AddButton("Install to all", () => result = plugins);
      await mMultiButtonDialog.ShowDialogAsync(dialogOptions).ConfigureAwait(false);
      // The returned value is whatever the button callback run by the dialog assigned.
      return result;
    }

  }
}
