/*
 * Installs an Unreal Engine plugin from package bytes when the user asks for a manual install.
 * ExecuteAsync reads the plugin variants from the package and picks one. When there is a single
 * variant it is used directly; otherwise the user chooses an engine version in a dialog. The
 * chosen variant goes to a generic InstallPluginAction set up with an Unreal locator,
 * notifications and folder validator. Any exception along the way is logged and swallowed.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using sybelio.Diagnostics;
  using sybelio.IO;

  using Connecter.IO;
  using Connecter.Services;

  internal class ManualInstallUnrealEnginePluginAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IMessageDialog mMessageDialog;
    private readonly ISettingsManager mSettingsManager;
    private readonly IMultiButtonDialog mMultiButtonDialog;
    private readonly IFolderBrowserDialog mFolderBrowserDialog;
    private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    private readonly UnrealEngineSettingsProvider mSettingsProvider;
    private readonly InstallUnrealEnginePluginActionParams mParams;

    public ManualInstallUnrealEnginePluginAction(
      IFileSystem fileSystem,
      IMessageDialog messageDialog,
      ISettingsManager settingsManager,
      IFolderBrowserDialog folderBrowserDialog,
      IMultiButtonDialog multiButtonDialog,
      IPopupNotificationsQueue popupNotificationsQueue,
      UnrealEngineSettingsProvider settingsProvider,
      InstallUnrealEnginePluginActionParams prms)
    {
      this.mFileSystem = fileSystem;
      this.mMessageDialog = messageDialog;
      this.mSettingsManager = settingsManager;
      this.mFolderBrowserDialog = folderBrowserDialog;
      this.mMultiButtonDialog = multiButtonDialog;
      this.mPopupNotificationsQueue = popupNotificationsQueue;
      this.mSettingsProvider = settingsProvider;
      this.mParams = prms;
    }

    public async Task ExecuteAsync()
    {
      try
      {
        // Each await uses ConfigureAwait(false), so the steps after it may resume on a thread-pool
        // thread rather than the caller's context.
        IEnumerable<UnrealEnginePluginData> plugins = await UnrealEnginePluginPackageReader.ReadAsync(mParams.PackageBytes).ConfigureAwait(continueOnCapturedContext: false);
        UnrealEnginePluginData pluginData = await SelectInstallationsAsync(plugins).ConfigureAwait(continueOnCapturedContext: false);
        // A null selection means no version button was pressed in the dialog, so nothing is
        // installed.
        if (pluginData != null)
        {
          await InstallPluginAsync(pluginData).ConfigureAwait(continueOnCapturedContext: false);
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, "Error while installing plugin");
      }
    }

    private async Task<UnrealEnginePluginData> SelectInstallationsAsync(IEnumerable<UnrealEnginePluginData> plugins)
    {
      UnrealEnginePluginData result = null;
      // Exactly one variant is used without asking. Zero or several variants go to the dialog,
      // which for zero offers no version buttons and so yields null.
      if (plugins.Count() == 1)
      {
        result = plugins.First();
      }
      else
      {
        result = await AskTheUserToSelectSpecificVersionAsync(plugins).ConfigureAwait(continueOnCapturedContext: false);
      }
      return result;
    }

    private async Task<UnrealEnginePluginData> AskTheUserToSelectSpecificVersionAsync(IEnumerable<UnrealEnginePluginData> plugins)
    {
      UnrealEnginePluginData result = null;

      MultiButtonDialogOptions options = new MultiButtonDialogOptions("Select engine version", true);
      foreach (var pluginData in plugins)
      {
        // Each button is labelled with its engine version and its callback stores that variant in
        // the captured result. Foreach gives every iteration its own pluginData, so each lambda
        // keeps its own variant.
        options.AddButton(pluginData.TargetEngineVersion.ToDisplayString(), () => { result = pluginData; }, false);
      }

      // result is read only after the dialog completes, so it holds the last pressed button's
      // variant, or null if none was pressed.
      await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);
      return result;
    }

    private async Task InstallPluginAsync(UnrealEnginePluginData pluginData)
    {
      // Uses manual mode, overwrites existing files and sets no failure mode. The folder locator
      // is built for the chosen variant's engine version.
      var installParams = new InstallPluginActionParams(pluginData, PluginInstallMode.Manual, PluginExtractionOptions.OverwriteExisingFiles, PluginInstallFailureMode.None);
      InstallPluginAction installAction = new InstallPluginAction(
        mFileSystem,
        mMessageDialog,
        mSettingsManager,
        mFolderBrowserDialog,
        new UnrealEnginePluginFolderLocator(pluginData.TargetEngineVersion),
        mPopupNotificationsQueue,
        mSettingsProvider,
        new UnealEnginIInstallationNotificatonsProvider(),
        new UnrealEginePluginsFolderValidator(),
        installParams);
      await installAction.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
    }
  }
}
