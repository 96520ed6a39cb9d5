/*
 * Extension methods that ask an IMaterialVisualizer whether it handles a file by testing the
 * extension against one of its format lists. Each FilePath overload takes the path's FileExtension
 * and forwards to the FileExtension overload, so both forms give the same answer.
 */
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class IMaterialVisualizerExtensions
	{
		public static bool SupportsGeometry(this IMaterialVisualizer visualizer, FilePath filePath)
		{
			return SupportsGeometry(visualizer, filePath.FileExtension);
		}

		public static bool SupportsGeometry(this IMaterialVisualizer visualizer, FileExtension fileExtension)
		{
			return visualizer.SupportedGeometryFormats.Contains(fileExtension);
		}

		public static bool SupportsMaterial(this IMaterialVisualizer visualizer, FilePath filePath)
		{
			return SupportsMaterial(visualizer, filePath.FileExtension);
		}

		public static bool SupportsMaterial(this IMaterialVisualizer visualizer, FileExtension fileExtension)
		{
			return visualizer.SupportedMaterialFormats.Contains(fileExtension);
		}

		public static bool SupportsImage(this IMaterialVisualizer visualizer, FilePath filePath)
		{
			return SupportsImage(visualizer, filePath.FileExtension);
		}

		public static bool SupportsImage(this IMaterialVisualizer visualizer, FileExtension fileExtension)
		{
			return visualizer.SupportededImageFormats.Contains(fileExtension);
		}

		/// <summary>
		/// Unlike the other checks, this one has no FilePath overload.
		/// </summary>
		public static bool SupportsEnvironmentMap(this IMaterialVisualizer visualizer, FileExtension fileExtension)
		{
			return visualizer.SupportedEnvironmentMapFormats.Contains(fileExtension);
		}

		public static bool IsFormatNotSupportedForAnything(this IMaterialVisualizer visualizer, FilePath filePath)
		{
			return IsFormatNotSupportedForAnything(visualizer, filePath.FileExtension);
		}

		/// <summary>
		/// True only when the extension is absent from the geometry, material and image lists.
		/// Environment map formats are not consulted, so an extension found only there still
		/// returns true.
		/// </summary>
		public static bool IsFormatNotSupportedForAnything(this IMaterialVisualizer visualizer, FileExtension fileExtension)
		{
			return !SupportsGeometry(visualizer, fileExtension) && !SupportsMaterial(visualizer, fileExtension) && !SupportsImage(visualizer, fileExtension);
		}
	}
}
