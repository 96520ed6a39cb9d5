/*
 * Resolves a texture path from an imported model to either an embedded-texture reference or an
 * existing file on disk. Resolve handles embedded paths first. For any other path it cleans the
 * original string and checks whether that file exists. If it does not, it searches by file name
 * alone in the root directory and its immediate subdirectories. Exceptions become a failed result,
 * and ResolveAsync only moves the same work onto the thread pool.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Connecter.IO;
	using sybelio.IO;

	internal class TexturePathResolver
	{
		/// <summary>
		/// The file system is used for every existence check and directory listing; the params
		/// supply the original texture path and the search root.
		/// </summary>
		public TexturePathResolver(IFileSystem fileSystem, ResolveTexturePathParams prms)
		{
			mFileSystem = fileSystem;
			mParams = prms;
		}

		public ResolveTexturePathResult Resolve()
		{
			ResolveTexturePathResult result = null;
			try
			{
				// Embedded references are turned into a result without touching the file system.
				if (AssimpTexturePath.IsPathToEmbeddedTexture(mParams.OriginalTexturePath))
				{
					result = ResolveTexturePathResult.Successful(AssimpTexturePath.FromEmbeddedPath(mParams.OriginalTexturePath));
				}
				else
				{
					result = ResolveExternalTextureFilePath();
				}
			}
			catch (Exception e)
			{
				// Any exception raised while resolving, including from file system calls, is
				// returned as a failed result instead of reaching the caller.
				result = ResolveTexturePathResult.Failed(e);
			}

			return result;
		}

		/// <summary>
		/// Because Resolve catches exceptions itself, resolution errors arrive as a failed result
		/// and do not fault the task.
		/// </summary>
		public Task<ResolveTexturePathResult> ResolveAsync()
		{
			return Task.Run(
				() =>
				{
					return this.Resolve();
				});
		}
		private ResolveTexturePathResult ResolveExternalTextureFilePath()
		{
			ResolveTexturePathResult result = null;
			FilePath originalTextureFilePath = ProcessOriginalTextureFilePathPath();
			if (mFileSystem.FileExists(originalTextureFilePath))
			{
				result = ResolveTexturePathResult.Successful(AssimpTexturePath.External(mParams.OriginalTexturePath, originalTextureFilePath));
			}
			else
			{
				// The fallback search uses only the file name of the cleaned path, so its
				// directory part is ignored from here on.
				result = TryFindTextureInDirectory(originalTextureFilePath.FileName, this.mParams.RootDirectoryPath);
			}

			return result;
		}

		private ResolveTexturePathResult TryFindTextureInDirectory(FileName textureFileName, DirectoryPath directoryPath, int currentDepth = 0)
		{
			// With MaxDepthToCheck 1, the root is checked at depth 0 and its direct subdirectories
			// at depth 1. Calls for their subdirectories arrive with depth 2 and stop here.
			if (currentDepth > MaxDepthToCheck)
			{
				return ResolveTexturePathResult.TextureFileNotFound(mParams.OriginalTexturePath);
			}

			FilePath filePath = directoryPath.GetFilePath(textureFileName);
			if (mFileSystem.FileExists(filePath))
			{
				return ResolveTexturePathResult.Successful(AssimpTexturePath.External(mParams.OriginalTexturePath, filePath));
			}

			var nextLevel = ++currentDepth;
			// Subdirectories are tried in enumeration order, and the first match wins.
			foreach (DirectoryPath item in mFileSystem.EnumerateDirectoryPaths(directoryPath, SearchOption.TopDirectoryOnly))
			{
				var result = TryFindTextureInDirectory(textureFileName, item, nextLevel);
				if (result.IsSuccessful)
				{
					return result;
				}
			}

			return ResolveTexturePathResult.TextureFileNotFound(mParams.OriginalTexturePath);
		}

		private FilePath ProcessOriginalTextureFilePathPath()
		{
			// Example: "./textures/wood.png" loses its leading '.' and '/' to become
			// "textures/wood.png", then turns into "textures\wood.png" below. A leading "../" is
			// stripped the same way.
			string processedFilePath = mParams.OriginalTexturePath.TrimStart(msInvalidPathChars);
			processedFilePath = processedFilePath.TrimEnd(msInvalidPathChars);
			processedFilePath = processedFilePath.Replace('/', '\\');
			return processedFilePath.ToFilePath();
		}

		private const int MaxDepthToCheck = 1;

		/// <summary>
		/// Combines the platform's invalid path characters with separators, wildcards, quotes and
		/// '.', and is used only to trim the ends of the path.
		/// </summary>
		private static readonly char[] msInvalidPathChars = Path.GetInvalidPathChars().Concat(new char[] { '/', ':', '*', '?', '<', '>', '|', '"', '.' }).ToArray();

		private readonly IFileSystem mFileSystem;

		private readonly ResolveTexturePathParams mParams;
	}
}
