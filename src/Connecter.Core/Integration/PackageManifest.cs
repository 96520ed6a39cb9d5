/*
 * Pairs package bytes with a manifest, and compares two manifests by Version first and by content
 * version second.
 */
namespace Connecter.Integration
{
	using System;
	using sybelio.Diagnostics;

	public class PackageData
	{
		public byte[] Bytes { get; private set; }
		public PackageManifest Manifest { get; private set; }

		public PackageData(byte[] bytes, PackageManifest manifest)
		{
			Bytes = bytes;
			Manifest = manifest;
		}
	}

	public class PackageManifest
	{
		public VersionInfo Version { get; set; }
		public int ContentVersion { get; set; }

		public PackageManifest() { }

		public PackageManifest(VersionInfo version, int contentVersion = 0)
		{
			Version = version;
			ContentVersion = contentVersion;
		}

		/// <summary>
		/// Version decides first and ContentVersion only breaks ties. For example, a higher Version
		/// with content 5 against content 9 still returns NewerVersion, and equal Versions with
		/// contents 1 and 3 return OlderContent.
		/// </summary>
		public PackageManifestComparisonResult CompareTo(PackageManifest other)
		{
			if(Version > other.Version)
			{
				return PackageManifestComparisonResult.NewerVersion;
			}

			if(Version < other.Version)
			{
				return PackageManifestComparisonResult.OlderVersion;
			}

			if(ContentVersion > other.ContentVersion)
			{
				return PackageManifestComparisonResult.NewerContent;
			}

			if(ContentVersion < other.ContentVersion)
			{
				return PackageManifestComparisonResult.OlderContent;
			}

			return PackageManifestComparisonResult.Equal;
		}
	}
}
