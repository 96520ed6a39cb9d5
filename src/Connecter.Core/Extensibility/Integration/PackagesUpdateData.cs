/*
 * Collects update data for integration plugin packages: one object pairs an integration version
 * with the updated packages, and each package entry joins its IntegrationPluginPackageInfo, its
 * PackageData and a flag telling whether the package changed.
 */
using System.Collections.Generic;
using Connecter.Integration;

namespace Connecter.Extensibility.Integration
{
	public class IntegrationPluginPackagesUpdateData
	{
		public VersionInfo IntegrationVersion { get; private set; }
		
		public IEnumerable<IntegrationPluginPackageUpdateData> UpdatedPackages { get; private set; }

		public IntegrationPluginPackagesUpdateData(VersionInfo integrationVersion, IEnumerable<IntegrationPluginPackageUpdateData> updatedPackages)
		{
			IntegrationVersion = integrationVersion;
			UpdatedPackages = updatedPackages;
		}
	}

	public class IntegrationPluginPackageUpdateData
	{
		public IntegrationPluginPackageInfo PackageInfo { get; private set; }
		
		public PackageData PackageData { get; private set; }
		
		/// <summary>
		/// Lets callers tell a changed package apart from one that is listed but unchanged.
		/// </summary>
		public bool HasChangesInPackage { get; private set; }

		public IntegrationPluginPackageUpdateData(IntegrationPluginPackageInfo packageInfo, PackageData packageData, bool hasChangesInPackage)
		{
			PackageInfo = packageInfo;
			PackageData = packageData;
			HasChangesInPackage = hasChangesInPackage;
		}

		/// <summary>
		/// Delegates to PackageInfo, so the text shows the package ID, Version and ContentVersion.
		/// </summary>
		public override string ToString()
		{
			return PackageInfo.ToString();
		}
	}
}
