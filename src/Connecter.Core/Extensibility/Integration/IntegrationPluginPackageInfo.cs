/*
 * Identifies an integration plugin package by its Guid, a VersionInfo and an integer content
 * version. The static Create overloads either read both versions from a PackageManifest or take
 * them directly, with the content version defaulting to 0. The properties have private setters and
 * are set only in the constructor, and ToString prints all three values on one line.
 */
using System;
using Connecter.Integration;

namespace Connecter.Extensibility.Integration
{
	public class IntegrationPluginPackageInfo
	{
		public static IntegrationPluginPackageInfo Create(Guid id, PackageManifest manifest)
		{
			// Takes both Version and ContentVersion from the manifest and passes them to the
			// three-value overload.
			return Create(id, manifest.Version, manifest.ContentVersion);
		}

		public static IntegrationPluginPackageInfo Create(Guid id, VersionInfo version, int contentVersion = 0)
		{
			return new IntegrationPluginPackageInfo(id, version, contentVersion);
		}

		public Guid ID { get; private set; }
		
		public VersionInfo Version { get; private set; }
		
		public int ContentVersion { get; private set; }
		
		public IntegrationPluginPackageInfo(Guid id, VersionInfo version, int contentVersion)
		{
			ID = id;
			Version = version;
			ContentVersion = contentVersion;
		}

		public override string ToString()
		{
			return string.Format("ID: {0}, Version: {1}, ContentVersion: {2}",ID,Version,ContentVersion);
		}
	}
}
