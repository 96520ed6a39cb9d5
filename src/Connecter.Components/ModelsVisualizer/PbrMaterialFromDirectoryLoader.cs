/*
 * Finds a PBR material among the top-level files of one directory and assembles it through a
 * material builder. Load and LoadAsync follow the same path: pick the workflow from which map
 * files exist, derive the material name from the first matching file, try each map the builder
 * supports, then finish in FinalizeBuild. FinalizeBuild either builds the material or reports the
 * missing required maps and releases the loaded textures. Every step lists the directory again
 * through the injected file system.
 */
using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using sybelio.IO;
using Sybelio.OpenGL.PBR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// Загрузчик всего материала из папки, создает композитный материал и соответствующие текстуры
	/// </summary>
	class PbrMaterialFromDirectoryLoader
	{
		/// <summary>
		/// All directory listings go through this abstraction rather than System.IO directly.
		/// </summary>
		private readonly IFileSystem mFileSystem;

		public PbrMaterialFromDirectoryLoader(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}

		public PbrMaterialLoadResult Load(DirectoryPath directoryPath, Sybelio.FileFormats.Substance.SBSImageSize sBSOutputSize, CancellationToken cancellation)
		{
			// Declared outside the try so the catch can release textures of maps already loaded;
			// it is still null if the failure comes before the builder exists, hence the
			// null-conditional call.
			IGLPbrMaterialBuilder builder = null;
			try
			{
				var workflowType = SelectWorkflowType(directoryPath);
				// None means no metallic or specular file was found, so no builder is created.
				if (workflowType == Sybelio.FileFormats.Substance.SBSWorkflowType.None)
				{
					return PbrMaterialLoadResult.NotFound;
				}
				var materialName = SelecteMaterialNameToLoad(directoryPath, workflowType);
				builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

				// A map with no matching file is simply skipped here; FinalizeBuild decides
				// whether that is acceptable.
				foreach (var mapType in builder.SupportedMaps)
				{
					TryLoadMapFromDirectory(directoryPath, materialName, builder, mapType);
				}
				return FinalizeBuild(builder);
			}
			catch (Exception)
			{
				builder?.DisposeTextures();
				// A bare rethrow keeps the original stack trace after cleanup.
				throw;
			}
		}

		/// <summary>
		/// Same steps as Load, but maps are loaded one after another, each awaited before the next.
		/// </summary>
		public async Task<PbrMaterialLoadResult> LoadAsync(DirectoryPath directoryPath, Sybelio.FileFormats.Substance.SBSImageSize size, CancellationToken cancellation)
		{
			IGLPbrMaterialBuilder builder = null;
			try
			{
				var workflowType = SelectWorkflowType(directoryPath);
				if (workflowType == Sybelio.FileFormats.Substance.SBSWorkflowType.None)
				{
					return PbrMaterialLoadResult.NotFound;
				}
				var materialName = SelecteMaterialNameToLoad(directoryPath, workflowType);
				builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

				foreach (var mapType in builder.SupportedMaps)
				{
					await TryLoadMapFromDirectoryAsync(directoryPath, materialName, builder, mapType);
				}
				return FinalizeBuild(builder);
			}
			catch (Exception)
			{
				builder?.DisposeTextures();
				throw;
			}
		}

		private static PbrMaterialLoadResult FinalizeBuild(IGLPbrMaterialBuilder builder)
		{
			// The missing-map list is read before the textures are disposed, and no material is
			// built in this case.
			if (builder.RequiresMoreMaps)
			{
				var result = PbrMaterialLoadResult.WithMissingMaps(builder.GetMissingRequiredMaps());
				builder.DisposeTextures();
				return result;
			}
			else
			{
				var material = builder.Build();
				return PbrMaterialLoadResult.Successful(material);
			}
		}

		private Sybelio.FileFormats.Substance.SBSWorkflowType SelectWorkflowType(DirectoryPath directoryPath)
		{
			// Metallic is checked first, so a directory holding both metallic and specular files
			// is treated as MetallicRoughness.
			if (mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly).Any(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Metallic, f.Name)))
			{
				return Sybelio.FileFormats.Substance.SBSWorkflowType.MetallicRoughness;
			}
			else if (mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly).Any(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Specular, f.Name)))
			{
				return Sybelio.FileFormats.Substance.SBSWorkflowType.SpecularGlossiness;
			}
			else
			{
				return Sybelio.FileFormats.Substance.SBSWorkflowType.None;
			}
		}

		private string SelecteMaterialNameToLoad(DirectoryPath directoryPath, Sybelio.FileFormats.Substance.SBSWorkflowType workflowType)
		{
			var mapType = workflowType == Sybelio.FileFormats.Substance.SBSWorkflowType.MetallicRoughness ? GLPbrTextureSlotType.Metallic : GLPbrTextureSlotType.Specular;
			// This is the same test SelectWorkflowType used, so a file is found unless the
			// directory changed between listings.
			var nameFile = mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(mapType, f.Name));
			if (nameFile == null)
			{
				throw new NotSupportedException("File not found");
			}
			var result = System.IO.Path.GetFileNameWithoutExtension(nameFile.Name);
			var assosiatedWords = PbrMaterialFromFileSystemHelper.GetAssosiatedNamesWithMapType(mapType);
			int index;
			// Only the first occurrence of each associated word is removed, ignoring case; if
			// "metallic" is one of them, "Brick_Metallic.png" yields "Brick_".
			foreach (var assosiated in assosiatedWords)
			{
				index = result.IndexOf(assosiated, StringComparison.OrdinalIgnoreCase);
				if (index > -1)
				{
					result = result.Remove(index, assosiated.Length);
				}
			}
			return result;
		}

		private void TryLoadMapFromDirectory(Connecter.IO.DirectoryPath directoryPath,
			string materialName,
			IGLPbrMaterialBuilder builder,
			GLPbrTextureSlotType slotType)
		{
			foreach (var file in mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly))
			{
				// A file must contain the material name and suit the slot; the first match in
				// listing order wins, and the break keeps it to one file per slot.
				if (StringUtil.Contains(file.Name, materialName, true) &&
					PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, file.Name))
				{
					builder.WithMapFromFile(file.FullName, slotType);
					break;
				}
			}
		}

		private async Task TryLoadMapFromDirectoryAsync(DirectoryPath directoryPath,
			string materialName,
			IGLPbrMaterialBuilder builder,
			GLPbrTextureSlotType slotType)
		{
			foreach (var file in mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly))
			{
				if (StringUtil.Contains(file.Name, materialName, true) &&
					PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, file.Name))
				{
					await builder.WithMapFromFileAsync(file.FullName, slotType);
					break;
				}
			}
		}
	}
}
