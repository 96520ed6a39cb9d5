/*
 * Convenience methods on IModelVisualizerFactory that accept a FilePath, take its FileExtension
 * and delegate to the factory's extension-based CanVisualize and GetSupportedModes.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class IModelVisualizerFactoryExtensions
	{
		public static bool CanVisualize(this IModelVisualizerFactory modelVisualizerFactory, FilePath filePath)
		{
			return modelVisualizerFactory.CanVisualize(filePath.FileExtension);
		}

		public static IEnumerable<ModelVisualizerMode> GetSupportedModes(this IModelVisualizerFactory modelVisualizerFactory, FilePath filePath)
		{
			return modelVisualizerFactory.GetSupportedModes(filePath.FileExtension);
		}

		/// <summary>
		/// Queries GetSupportedModes again rather than reusing an earlier result, then looks for
		/// ShowGeometry.
		/// </summary>
		public static bool SupportsGeometryModeFor(this IModelVisualizerFactory modelVisualizerFactory, FilePath filePath)
		{
			return GetSupportedModes(modelVisualizerFactory, filePath).Contains(ModelVisualizerMode.ShowGeometry);
		}

		/// <summary>
		/// False when the factory reports no modes for the extension.
		/// </summary>
		public static bool HasSupportedModesFor(this IModelVisualizerFactory modelVisualizerFactory, FilePath filePath)
		{
			return GetSupportedModes(modelVisualizerFactory, filePath).Any();
		}
	}
}
