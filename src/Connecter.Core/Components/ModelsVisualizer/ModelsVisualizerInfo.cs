/*
 * Records the current Assimp and Substance viewer version numbers. It also records which
 * extensions each Assimp version affected, so the changes after a given version can be listed.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class ModelsVisualizerInfo
	{
		public const int AssimpVisualizerVersion = 8;
		public const int SubstanceVisualizerVersion = 10;
		public const string ComponentName = "ModelsVisualizer";

		/// <summary>
		/// Keeps only changes strictly newer than fromVersion. From 6 the result holds versions 7
		/// (LXO) and 8 (BVH); from 8 it is empty.
		/// </summary>
		public static IEnumerable<VisualizerChange> GetAssimpVisualizerChangesAfterVersion(int fromVersion)
		{
			return GetAllAssimpVisualizerChanges().Where(c => c.Version > fromVersion).ToArray();
		}

		private static IEnumerable<VisualizerChange> GetAllAssimpVisualizerChanges()
		{
			return new[]
			{
				new VisualizerChange(5, AssimpSupportedExtensions.Extensions.ToFileExtensions()),
				new VisualizerChange(6, FileExtensions.FBX),
				new VisualizerChange(7, FileExtensions.LXO),
				new VisualizerChange(8, FileExtensions.BVH),
			};
		}
	}
}
