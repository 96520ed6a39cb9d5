/*
 * Lists the file extensions each viewer group accepts and answers membership checks per group. The
 * Assimp group is a case-insensitive set of strings. The Substance, glTF, HDR and other groups are
 * arrays of FileExtension values searched with LINQ Contains, which relies on FileExtension's own
 * equality.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public static class AssimpSupportedExtensions
	{
		/// <summary>
		/// Returns the set itself, so callers enumerate it in the set's order rather than in the
		/// order the entries are listed.
		/// </summary>
		public static IEnumerable<string> Extensions
		{
			get { return msExtension; }
		}

		/// <summary>
		/// Compares the extension's Value string against the set ignoring case, so ".OBJ" and
		/// ".obj" both match.
		/// </summary>
		public static bool Contains(FileExtension extension)
		{
			return msExtension.Contains(extension.Value);
		}

		/// <summary>
		/// OrdinalIgnoreCase makes lookups case-insensitive, and the set stores each entry once, so
		/// the repeated ".mdl" adds nothing.
		/// </summary>
		static HashSet<string> msExtension = new HashSet<string>(new[]
			{
				".dae",
				".3ds",
				".ase",
				".obj",
				".ifc",
				".xgl", ".zgl",
				".ply",
				".lwo", ".lws", ".lxo",
				".stl",
				".x",
				".ac",
				".ms3d",
				".cob", ".scn",
				".bvh",
				".xml",
				".irrmesh",
				".mdl",
				".md2",
				".md3", ".pk3",
				".b3d",
				".q3d", ".q3s",
				".nff",
				".off",
				".raw",
				".ter",
				".mdl",
				".hmp",
				".ndo",
				".dxf",
				".csm",
				".irr",
				".mdc",
				".smd", ".vta",
				".m3",
				".3d",
				".md5",
				".c4d",
				".fbx",
				".md5mesh"
			}, System.StringComparer.OrdinalIgnoreCase);
	}

	public static class SubstancesSupportedExtensions
	{
		public static readonly IReadOnlyList<FileExtension> Extensions = new[] {FileExtensions.SBSAR };

		public static bool Contains(FileExtension extension)
		{
			return Extensions.Contains(extension);
		}
	}

	public static class GltfSupportedExtensions
	{
		public static IReadOnlyList<FileExtension> Extensions = new[]
			{
				FileExtensions.GLTF,
				FileExtensions.GLB
			};

		public static bool Contains(FileExtension extension)
		{
			return Extensions.Contains(extension);
		}
	}

	public static class HrdSupportedExtensions
	{
		public static IReadOnlyList<FileExtension> Extensions = new[]
			{
				FileExtensions.HDR,
				FileExtensions.HDRI,
				FileExtensions.EXR
			};

		public static bool Contains(FileExtension extension)
		{
			return Extensions.Contains(extension);
		}
	}

	public static class OtherSupportedExtensions
	{
		public static IReadOnlyList<FileExtension> Extensions = new[]
			{
				FileExtensions._3MF
			};

		public static bool Contains(FileExtension extension)
		{
			return Extensions.Contains(extension);
		}
	}
}
