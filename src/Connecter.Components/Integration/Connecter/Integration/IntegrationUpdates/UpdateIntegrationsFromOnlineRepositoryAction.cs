/*
 * Checks installed integration plugins against an online registry and updates the ones that are
 * behind. ExecuteAsync downloads the registry from the first manifest URL that works, then pairs
 * each registry entry with a local installer by ID. For each pair it decides whether an update is
 * due, downloads the needed package binaries and hands them to the installer. Progress and
 * failures go to the shared BackgroundProcessReporter. One plugin's failure becomes its own
 * UpdateFailed status and does not stop the others.
 */
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Web;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Integration.IntegrationUpdates
{
  internal class UpdateIntegrationsFromOnlineRepositoryAction
  {
    private readonly IWebClient mWebClient;
    private readonly IEnumerable<IIntegrationPluginInstaller> mIntegrationPluginInstallers;
    private readonly BackgroundProcessReporter mBackgroundProcessReporter;
    /// <summary>
    /// Tried in enumeration order; the first URL that downloads without throwing is the one used.
    /// </summary>
    private readonly IEnumerable<string> mPluginsManifestUrls;

    public UpdateIntegrationsFromOnlineRepositoryAction(IWebClient webClient,
                                                          IEnumerable<IIntegrationPluginInstaller > integrationPluginInstallers,
                                                          BackgroundProcessReporter backgroundProcessReporter,
                                                          IEnumerable<string> pluginsManifestUrls)
    {
      mWebClient = webClient;
      mIntegrationPluginInstallers = integrationPluginInstallers;
      mBackgroundProcessReporter = backgroundProcessReporter;
      mPluginsManifestUrls = pluginsManifestUrls;
    }

    /// <summary>
    /// Every path assigns result before the up-to-date check, so result is not null there.
    /// </summary>
    public async Task<UpdatePluginsResult> ExecuteAsync()
    {
      UpdatePluginsResult result = null;
      try
      {
        var repoData = await TryDownloadPluginRegistryDataAsync().ConfigureAwait(false);
        // A null here means no manifest URL produced data, or the URL list was empty.
        if (repoData == null)
        {
          result = UpdatePluginsResult.Failed;
        }
        else
        {
          var updatedPlugins = await UpdateIntegrationsAsync(repoData.Plugins).ConfigureAwait(false);

          result = UpdatePluginsResult.Successful(updatedPlugins);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while updating the integrations");
        mBackgroundProcessReporter.UpdatingAllIntegrationsFromRepositoryFailed();
        result = UpdatePluginsResult.Failed;
      }

      if (result.AreAllPluginUpToDate)
      {
        mBackgroundProcessReporter.IntegrationsAreUpToDate();
      }

      return result;
    }

    private async Task<IntegrationPluginRegistryData> TryDownloadPluginRegistryDataAsync()
    {
      IntegrationPluginRegistryData repoData = null;
      // A failed URL is reported and the next one is tried. The loop stops at the first download
      // that does not throw, even if that download returned null.
      foreach (var manifestUrl in mPluginsManifestUrls)
      {
        try
        {
          repoData = await mWebClient.DownloadJsonDataAsync<IntegrationPluginRegistryData>(manifestUrl).ConfigureAwait(false);
          break;
        }
        catch (Exception e)
        {
          mBackgroundProcessReporter.ErrorWhileDownloadingMetadata(e);
        }
      }

      return repoData;
    }

    private async Task<IEnumerable<UpdatePluginResult>> UpdateIntegrationsAsync(IEnumerable<PluginRegistryEntry> pluginRegistryEntries)
    {
      var updatedPlugins = new List<UpdatePluginResult>();
      foreach (var pluginRegistryEntry in pluginRegistryEntries)
      {
        // If several installers share an ID, the first one wins.
        var pluginInstaller = mIntegrationPluginInstallers.FirstOrDefault(i => i.ID == pluginRegistryEntry.ID);
        if (pluginInstaller != null)
        {
          var pluginUpdateResult = await UpdateIntegrationIfNecessaryAsync(pluginRegistryEntry, pluginInstaller).ConfigureAwait(false);
          updatedPlugins.Add(pluginUpdateResult);
        }
        else
        {
          // Registry entries with no matching installer are reported by name and left out of the
          // returned results.
          mBackgroundProcessReporter.IntegrationInstallerNotFound(pluginRegistryEntry.Name);
        }
      }

      return updatedPlugins;
    }

    private async Task<UpdatePluginResult> UpdateIntegrationIfNecessaryAsync(PluginRegistryEntry pluginEntry, IIntegrationPluginInstaller pluginInstaller)
    {
      // For example, installer integration version 2 and registry version 3 gives an update. Equal
      // versions give UpToDate without any package download.
      if (ShouldPerformUpdateOnIntegration(pluginEntry, pluginInstaller))
      {
        var pluginUpdateStatus = await TryUpdateIntegrationAsync(pluginEntry, pluginInstaller).ConfigureAwait(false);
        return new UpdatePluginResult(pluginInstaller.PluginName, pluginUpdateStatus);
      }

      return UpdatePluginResult.UpToDate(pluginInstaller.PluginName);
    }

    private async Task<UpdatePluginStatus> TryUpdateIntegrationAsync(PluginRegistryEntry pluginEntry, IIntegrationPluginInstaller pluginInstaller)
    {
      // Stays AlreadyUpToDate only when no packages qualify and the registry entry's
      // IntegrationVersion fails IsNotNullOfEmpty.
      var updateStatus = UpdatePluginStatus.AlreadyUpToDate;
      try
      {
        var newPackages = await GetNewerPackagesAsync(pluginEntry, pluginInstaller).ConfigureAwait(false);
        if (ShouldUpdateIntegrationWithPackages(pluginEntry, newPackages))
        {
          await TryUpdateIntegrationWithPackagesAsync(pluginEntry, pluginInstaller, newPackages).ConfigureAwait(false);

          updateStatus = UpdatePluginStatus.Updated;
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while updating packages for {0}", pluginInstaller.PluginName);
        updateStatus = UpdatePluginStatus.UpdateFailed;
      }

      return updateStatus;
    }

    private async Task<IEnumerable<IntegrationPluginPackageUpdateData>> GetNewerPackagesAsync(PluginRegistryEntry pluginEntry, IIntegrationPluginInstaller pluginInstaller)
    {
      var newerPackages = new List<IntegrationPluginPackageUpdateData>();
      // When this is true, every matched package is downloaded whether or not it changed, and the
      // newerVersion flag tells the installer which ones changed.
      bool isUpdateOnPluginInstaller = pluginInstaller.IntegrationVersion.IsNotNullOfEmpty();
      foreach (var packageInfoFromRepository in pluginEntry.Packages)
      {
        // Repository packages that the installer does not list are skipped.
        var packageInfoFromInstaller = pluginInstaller.Packages.FirstOrDefault(p => p.ID == packageInfoFromRepository.ID);
        if (packageInfoFromInstaller != null)
        {
          bool newerVersion = HasChangesInPackage(packageInfoFromRepository, packageInfoFromInstaller);
          // Equivalent to newerVersion || isUpdateOnPluginInstaller.
          if (!(!newerVersion && !isUpdateOnPluginInstaller))
          {
            var packageBinary = await mWebClient.DownloadDataAsync(packageInfoFromRepository.DownloadUrl).ConfigureAwait(false);
            var updatePackageData = new IntegrationPluginPackageUpdateData(packageInfoFromInstaller,
                                                                            packageInfoFromRepository.CreatePackageData(packageBinary),
                                                                            newerVersion);
            newerPackages.Add(updatePackageData);
          }
        }
      }

      return newerPackages;
    }

    private async Task TryUpdateIntegrationWithPackagesAsync(PluginRegistryEntry pluginEntry, IIntegrationPluginInstaller pluginInstaller, IEnumerable<IntegrationPluginPackageUpdateData> packagesToUpdate)
    {
      try
      {
        // The repository's integration version is passed together with the packages, so the
        // installer can record the version it moves to.
        var updatePluginData = new IntegrationPluginPackagesUpdateData(pluginEntry.IntegrationVersion, packagesToUpdate);
        var updateResult = await pluginInstaller.UpdatePackagesAsync(updatePluginData).ConfigureAwait(false);
        // Statuses other than Updated and UpdateFailed fall through without a report or an
        // exception.
        switch (updateResult.Status)
        {
          case IntegrationPluginUpdateStatus.Updated:
            mBackgroundProcessReporter.IntegrationUpdated(pluginInstaller.PluginName, updateResult.Version);
            break;
          case IntegrationPluginUpdateStatus.UpdateFailed:
            // Thrown inside the try so the catch below logs and reports it before rethrowing.
            throw new InvalidOperationException($"Updating packages for {pluginInstaller.PluginName} failed");
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while downloading nad installing update for plugin {0}", pluginInstaller.PluginName);
        mBackgroundProcessReporter.UpdatingIntegrationFromRepositoryFailed(pluginInstaller.PluginName);
        // Rethrown so that TryUpdateIntegrationAsync records UpdateFailed for this plugin.
        throw;
      }
    }

    private bool ShouldPerformUpdateOnIntegration(PluginRegistryEntry pluginEntryInRepository, IIntegrationPluginInstaller pluginInstaller)
    {
      // True when the installer has no usable integration version yet, or when the repository's
      // version is strictly greater.
      return (!pluginInstaller.IntegrationVersion.IsNotNullOfEmpty()) || (pluginEntryInRepository.IntegrationVersion > pluginInstaller.IntegrationVersion);
    }

    private bool ShouldUpdateIntegrationWithPackages(PluginRegistryEntry pluginEntry, IEnumerable<IntegrationPluginPackageUpdateData> packagesToUpdate)
    {
      // An update still goes ahead with no packages if the registry entry carries an integration
      // version, so the version alone can be applied.
      return packagesToUpdate.Any() || pluginEntry.IntegrationVersion.IsNotNullOfEmpty();
    }

    private bool HasChangesInPackage(PluginPackageInfo packageInfoFromRepository, IntegrationPluginPackageInfo packageInfoFromInstaller)
    {
      // Either counter being behind counts as a change. For example, installer 1.2 with content 3
      // against repository 1.2 with content 4 gives true.
      return ((packageInfoFromInstaller.Version < packageInfoFromRepository.Version)) || ((packageInfoFromInstaller.ContentVersion < packageInfoFromRepository.ContentVersion));
    }
  }

}
