/*
 * Message body for exported packages: their source directory, the destination folder and
 * information for each exported asset.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
	internal class ReceiveExportedPackages
	{
		public string PackageDirectoryFullPath { get; set; }

		public string PackageDestinationFolder { get; set; }

		public UAssetInfo[] ExportedAssets { get; set; }

		public ReceiveExportedPackages()
		{
		}
	}
}
