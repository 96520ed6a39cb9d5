/*
 * Combines the per-viewer extension groups into the model viewer's geometry, material and
 * environment map format lists.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class ModelVisualizerSupportedExtensions
	{
		/// <summary>
		/// The Assimp strings are converted to FileExtension values first, and Union drops
		/// extensions that appear in more than one group.
		/// </summary>
		public static readonly IReadOnlyList<FileExtension> SupportedGeometryFormats =
			AssimpSupportedExtensions.Extensions.ToFileExtensions()
				.Union(GltfSupportedExtensions.Extensions)
				.Union(OtherSupportedExtensions.Extensions)
				.ToArray();

		public static readonly IReadOnlyList<FileExtension> SupportedMaterialFormats = new[] { FileExtensions.ZIP, FileExtensions.SBSAR };
		public static readonly IReadOnlyList<FileExtension> SupportedEnvironmentMapFormats = HrdSupportedExtensions.Extensions;
		
		public static IEnumerable<FileExtension> GetAllSupportedExtensions()
		{
			return SupportedGeometryFormats.Union(SupportedMaterialFormats).ToArray();
		}

		/// <summary>
		/// Checks the Assimp, Substance, glTF, HDR and other groups directly. HDR files therefore
		/// count here and ZIP does not, whereas GetAllSupportedExtensions includes ZIP but no HDR
		/// formats.
		/// </summary>
		public static bool Contains(FileExtension extension)
		{
			return AssimpSupportedExtensions.Contains(extension) || SubstancesSupportedExtensions.Contains(extension) || GltfSupportedExtensions.Contains(extension) || HrdSupportedExtensions.Contains(extension) || OtherSupportedExtensions.Contains(extension);
		}
	}
}
