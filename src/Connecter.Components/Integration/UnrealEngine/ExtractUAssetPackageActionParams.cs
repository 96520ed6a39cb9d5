/*
 * Immutable input for ExtractUAssetPackageAction: the zip package to read and the directory that
 * receives extracted entries, both fixed at construction.
 */
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class ExtractUAssetPackageActionParams
	{
		public FilePath PackageFilePath
		{
			get;
			private set;
		}

		public DirectoryPath DestDirectoryPath
		{
			get;
			private set;
		}

		public ExtractUAssetPackageActionParams(FilePath packageFilePath, DirectoryPath destDirectoryPath)
			: base()
		{
			this.PackageFilePath = packageFilePath;
			this.DestDirectoryPath = destDirectoryPath;
		}
	}
}
