/*
 * Finds a texture file on disk for a path stored in a model, returning the found path or an empty
 * string when nothing matches. It tries the cleaned path as given, then the path's file name
 * inside the given directory. If neither exists, it repeats the search in each immediate
 * subdirectory. Paths starting with '*' are returned unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class TexturePathResolver
    {
        private static readonly char[] msInvalidPathChars = Path.GetInvalidPathChars().Concat(new [] {'/', ':', '*', '?', '<', '>', '|', '\"'}).ToArray();
        /// <summary>
        /// With a starting level of 0, the search covers the directory and its direct
        /// subdirectories: a subdirectory is searched at level 1, and any deeper call at level 2
        /// returns empty at once.
        /// </summary>
        private const int PATH_LEVEL_TO_SEARCH_TEXTURE = 1;

        public static Task<string> TryResolvePathAsync(string originalTexturePath, DirectoryPath directoryPath, int pathLevel = 0)
        {
            return Task.Run(() => TryResolvePath(originalTexturePath, directoryPath, pathLevel));
        }

        public static string TryResolvePath(string originalTexturePath, DirectoryPath directoryPath, int pathLevel = 0)
        {
            if (pathLevel > PATH_LEVEL_TO_SEARCH_TEXTURE)
            {
                return string.Empty;
            }
            var currentPathLevelToSearch = ++pathLevel;

            if (originalTexturePath.StartsWith("*"))
            {
                // Embedded resource, not possible to load imitialize value directly.
                return originalTexturePath;
            }

            // Trimming also strips leading slashes and colons, so "/textures/a.png" becomes
            // "textures/a.png"; File.Exists then resolves that relative path against the current
            // directory.
            var texturePath = ProcessTexturePath(originalTexturePath);

            if (File.Exists(texturePath))
            {
                return texturePath;
            }

            string newTexturePath;
            try
            {
                // Only the file name is kept, so textures/a.png is looked for as a.png directly in
                // the directory. A failure while building that path is rethrown as
                // InvalidTexturePathException.
                newTexturePath = directoryPath.GetFilePath(Path.GetFileName(texturePath)).FullPath;
            }
            catch (Exception e)
            {
                throw new InvalidTexturePathException(originalTexturePath, "Invalid texture path", e);
            }

            if (File.Exists(newTexturePath))
            {
                return newTexturePath;
            }

            var subdirectoriesPaths = Directory.EnumerateDirectories(directoryPath.FullPath).Select(d => DirectoryPath.Create(d));

            foreach (var subdirectoryPath in subdirectoriesPaths)
            {
                // The cleaned path is passed on, and the first non-empty result from any
                // subdirectory ends the search.
                var result = TryResolvePath(texturePath, subdirectoryPath, currentPathLevelToSearch);
                if (StringUtil.IsNotNullOrEmpty(result))
                {
                    return result;
                }
            }

            return string.Empty;
        }

        private static string ProcessTexturePath(string texturePath)
        {
            texturePath = texturePath.TrimStart(msInvalidPathChars);
            texturePath = texturePath.TrimEnd(msInvalidPathChars);
            return texturePath;
        }
    }
}
