/*
 * Updates each supplied integration plugin installer from its build-in version, one installer
 * after another, and gathers the outcomes into an UpdatePluginsResult. ExecuteAsync reports the
 * stage, awaits the sequential loop and wraps the per-plugin results. It reports "all up to date"
 * only when that combined result says so. Each installer's outcome is mapped to Updated, Failed or
 * UpToDate. An exception from one installer is logged, reported and turned into a Failed entry, so
 * the remaining installers still run.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Integration.IntegrationUpdates;
using sybelio.Diagnostics;

namespace Connecter.Integration.IntegrationUpdates
{
    internal class UpdateIntegrationsFromBuildInVersionsAction
    {
        private readonly IEnumerable<IIntegrationPluginInstaller> mIntegrationPluginInstallers;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        public UpdateIntegrationsFromBuildInVersionsAction(IEnumerable<IIntegrationPluginInstaller> integrationPluginInstallers, BackgroundProcessReporter backgroundProcessReporter)
        {
            mIntegrationPluginInstallers = integrationPluginInstallers;
            mBackgroundProcessReporter = backgroundProcessReporter;
        }

        public async Task<UpdatePluginsResult> ExecuteAsync()
        {
            mBackgroundProcessReporter.UpdatingIntegrationsFromBuildInVersion();
            
            var results = await UpdateIntegrationsAsync().ConfigureAwait(false);

            // Successful is used whatever the single outcomes are; failed plugins appear as Failed
            // entries inside results rather than as a failed overall result.
            var updatePluginsResult = UpdatePluginsResult.Successful(results);

            if (updatePluginsResult.AreAllPluginUpToDate)
            {
                mBackgroundProcessReporter.IntegrationsAreUpToDate();
            }

            return updatePluginsResult;
        }

        private async Task<IEnumerable<UpdatePluginResult>> UpdateIntegrationsAsync()
        {
            var results = new List<UpdatePluginResult>();

            // Awaiting inside the loop runs the installers strictly in order, one at a time, and
            // results keeps that order. An empty sequence gives an empty list.
            foreach (var pluginInstaller in mIntegrationPluginInstallers)
            {
                var result = await UpdateIntegrationAsync(pluginInstaller).ConfigureAwait(false);
                results.Add(result);
            }

            return results;
        }

        private async Task<UpdatePluginResult> UpdateIntegrationAsync(IIntegrationPluginInstaller pluginInstaller)
        {
            UpdatePluginResult updatePluginResult = null;

            // The try covers the update call, the progress report and the mapping, so an exception
            // in any of them gives Failed for this plugin instead of stopping the loop.
            try
            {
                var updateResult = await pluginInstaller.UpdateFromBuildInVersionAsync().ConfigureAwait(false);

                if (updateResult.HasUpdatedIntegration)
                {
                    mBackgroundProcessReporter.IntegrationUpdated(pluginInstaller.PluginName, updateResult.Version);
                }

                updatePluginResult = CreateUpdatePluginResult(pluginInstaller, updateResult);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while updating integration");
                mBackgroundProcessReporter.UpdatingIntegrationFromBuildInVersionFailed(pluginInstaller.PluginName);

                updatePluginResult = UpdatePluginResult.Failed(pluginInstaller.PluginName);
            }

            return updatePluginResult;
        }

        private UpdatePluginResult CreateUpdatePluginResult(IIntegrationPluginInstaller pluginInstaller, IntegrationPluginUpdateResult updateResult)
        {
            UpdatePluginResult updatePluginResult;

            // HasUpdatedIntegration is checked before HasFailed, so a result with both flags
            // counts as Updated; a result with neither flag counts as UpToDate.
            if (updateResult.HasUpdatedIntegration)
            {
                updatePluginResult = UpdatePluginResult.Updated(pluginInstaller.PluginName);
            }
            else if (updateResult.HasFailed)
            {
                updatePluginResult = UpdatePluginResult.Failed(pluginInstaller.PluginName);
            }
            else
            {
                updatePluginResult = UpdatePluginResult.UpToDate(pluginInstaller.PluginName);
            }

            return updatePluginResult;
        }
    }
}
