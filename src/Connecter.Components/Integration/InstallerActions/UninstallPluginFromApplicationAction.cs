/*
 * Uninstalls the given plugin installations on the thread pool and unregisters the removed ones
 * from the installations provider. Execute turns the remover's outcome into a Canceled or
 * Successful result that carries the per-plugin results. Exceptions become a Failed result, and
 * failed results are logged.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.InstallerActions
{
    internal class UninstallPluginFromApplicationAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        /// <summary>
        /// Taken from the parameters when the action is created, so the set of installations is
        /// fixed for the life of the action.
        /// </summary>
        private readonly IEnumerable<PluginInstallationInfo> mInstallations;

        public UninstallPluginFromApplicationAction(IFileSystem fileSystem, IPluginInstallationsProvider installationsProvider, UninstallPluginFromApplicationActionParams prms)
        {
            mFileSystem = fileSystem;
            mInstallationsProvider = installationsProvider;
            mInstallations = prms.Installations;
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        public Task<PluginInstallerResult> ExecuteAsync()
        {
            return Task.Run(() => Execute());
        }

        #region  Private methods

        private PluginInstallerResult Execute()
        {
            PluginInstallerResult result = null;

            try
            {
                // Files are removed on disk first, and the provider is updated only afterwards
                // inside RemoveInstallations.
                PluginInstallationRemoveResult removeResult = RemoveInstallations(mInstallations);

                if (removeResult.IsCanceled)
                {
                    result = PluginInstallerResult.Canceled();
                }
                else
                {
                    // This result is Successful even if some single plugins failed to be removed;
                    // their own results in RemovePluginResults show which ones.
                    result = PluginInstallerResult.Successful(removeResult.RemovePluginResults);
                }
            }
            catch (Exception exc)
            {
                result = PluginInstallerResult.Failed(exc);
            }

            if (result.HasFailed)
            {
                Log.Error(result.Exception, "Unpading plugins failed");
            }

            return result;
        }

        private PluginInstallationRemoveResult RemoveInstallations(IEnumerable<PluginInstallationInfo> installations)
        {
            PluginInstallationRemover remover = new PluginInstallationRemover(mFileSystem);
            PluginInstallationRemoveResult result = remover.RemoveInstallations(installations);

            // The provider changes only when the overall removal succeeded, and then only for
            // plugins whose own removal succeeded, so plugins that failed to be removed stay
            // registered.
            if (result.IsSuccessful)
            {
                foreach (PluginInstallResult pluginResult in result.RemovePluginResults)
                {
                    if (pluginResult.IsSuccessful)
                    {
                        mInstallationsProvider.RemoveInstallation(pluginResult.Installation);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
