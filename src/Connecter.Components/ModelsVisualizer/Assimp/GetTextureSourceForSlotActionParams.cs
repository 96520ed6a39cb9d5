/*
 * Carries the three inputs GetTextureSourceForSlotAction needs: the imported scene, used for
 * embedded textures; the scene file path, whose directory is the root for resolving texture paths;
 * and the texture slot being resolved. Values are fixed after construction.
 */
using Assimp;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class GetTextureSourceForSlotActionParams {
        public Scene Scene {
            get;
            private set;
        }

        public FilePath SceneFilePath {
            get;
            private set;
        }

        public TextureSlot TextureSlot {
            get;
            private set;
        }

        public GetTextureSourceForSlotActionParams(Scene scene, FilePath sceneFilePath, TextureSlot textureSlot) {
            Scene = scene;
            SceneFilePath = sceneFilePath;
            TextureSlot = textureSlot;
        }
    }
}
