/*
 * Carries the already-found plugin installations into InstallNewVersionFromPackageAction; an empty
 * sequence means install, a non-empty one means update.
 */
using System.Collections.Generic;

namespace Connecter.Components.Integration
{
	internal class InstallNewVersionFromPackageActionParams
	{
		public IEnumerable<PluginInstallationInfo> ExistingInstallations { get; private set; }

		public InstallNewVersionFromPackageActionParams(IEnumerable<PluginInstallationInfo> existingInstallations)
		{
			ExistingInstallations = existingInstallations;
		}
	}
}
