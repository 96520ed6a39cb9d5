/*
 * Message body naming one asset by its full path string; the FilePath constructor forwards that
 * path's FullPath.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class LocateUAsset
	{
		public string AssetFullPath { get; set; }

		public LocateUAsset()
		{
		}

		public LocateUAsset( FilePath filePath )
			: this( filePath.FullPath )
		{
		}

		public LocateUAsset( string assetFullPath )
		{
			AssetFullPath = assetFullPath;
		}
	}
}
