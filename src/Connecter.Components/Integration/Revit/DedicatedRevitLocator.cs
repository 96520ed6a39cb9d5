/*
 * Reports which installed Revit versions also have the add-in installed, by pairing Revit
 * installations with add-in installations on their version names.
 */
using Connecter.Extensibility.Integration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Revit
{
    internal class DedicatedRevitLocator : IDedicatedInstanceLocator
    {
        private readonly IRevitLocator mRevitLocator;
        private readonly IRevitAddInInstallationsProvider mRevitAddInInstallationsLocator;

        public bool HasAvailableInstallations
        {
            get { return mRevitAddInInstallationsLocator.HasInstallations; }
        }

        public DedicatedRevitLocator(IRevitLocator revitLocator, IRevitAddInInstallationsProvider revitAddInInstallationsLocator)
        {
            mRevitLocator = revitLocator;
            mRevitAddInInstallationsLocator = revitAddInInstallationsLocator;
        }

        async Task<IEnumerable<AppInstallationInfo>> IDedicatedInstanceLocator.LocateAsync()
        {
            IEnumerable<RevitInstallationInfo> revitInstallations = await mRevitLocator.LocateAsync().ConfigureAwait(false);
            IEnumerable<RevitAddInInstallationInfo> pluginInstallations = await mRevitAddInInstallationsLocator.GetInstallationsAsync().ConfigureAwait(false);
            // Keeps a Revit installation only if some add-in entry's RevitVersionName equals its
            // VersionName in an ordinal, case-sensitive comparison. For example, Revit found for
            // 2020 and 2021 with an add-in only for 2021 returns just the 2021 entry. ToArray
            // materializes the result before it is returned.
            return revitInstallations.Where(i => pluginInstallations.Any(pi => string.Equals(pi.RevitVersionName, i.VersionName))).ToArray();
        }
    }
}
