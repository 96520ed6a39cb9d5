/*
 * Inputs for resolving a texture path: the path as written in the material slot and the directory
 * it is resolved against, fixed once constructed.
 */
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class ResolveTexturePathParams {
        public string OriginalTexturePath {
            get;
            private set;
        }

        public DirectoryPath RootDirectoryPath {
            get;
            private set;
        }

        public ResolveTexturePathParams(string originalTexturePath, DirectoryPath rootDirectoryPath) {
            OriginalTexturePath = originalTexturePath;
            RootDirectoryPath = rootDirectoryPath;
        }
    }
}
