/*
 * Adapts two caller-supplied delegates to the plugin installations updater interface. Each
 * interface method forwards straight to its delegate and returns that delegate's task unchanged.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    internal class DelegatedPluginInstallationsUpdater : IPluginInstallationsUpdater
    {
        private readonly Func<VersionInfo, Task<bool>> mHasOlderInstallationsAsync;
        private readonly Func<Task> mUpdateOutdatedInstallationsAsync;

        /// <summary>
        /// Neither delegate is checked for null, so a null delegate fails only when its method is
        /// called.
        /// </summary>
        public DelegatedPluginInstallationsUpdater(Func<VersionInfo, Task<bool>> hasOlderInstallationsAsync, Func<Task> updateOutdatedInstallations)
        {
            mHasOlderInstallationsAsync = hasOlderInstallationsAsync;
            mUpdateOutdatedInstallationsAsync = updateOutdatedInstallations;
        }

        public Task<bool> HasOlderInstallationsAsync(VersionInfo versionInfo)
        {
            return mHasOlderInstallationsAsync(versionInfo);
        }

        public Task UpdateOutdatedInstallationsAsync()
        {
            return mUpdateOutdatedInstallationsAsync();
        }
    }
}
