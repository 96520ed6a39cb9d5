/*
 * Holds the extensions (FBX and BVH) for which the model viewer supports animation, with a
 * membership check based on FileExtension equality.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class ModelVisualizerAnimationSupportedExtensions
	{
		public static IReadOnlyList<FileExtension> Extensions = new[]
		{
			FileExtensions.FBX,
			FileExtensions.BVH
		};

		public static bool Contains(FileExtension extension)
		{
			return Extensions.Contains(extension);
		}
	}
}
