/*
 * Inputs for LoadTextureForSlotAction: the scene, the scene file path and the texture slot. They
 * are fixed at construction and copied unchanged into GetTextureSourceForSlotActionParams before
 * the source lookup.
 */
using Assimp;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class LoadTextureForSlotActionParams {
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

        public LoadTextureForSlotActionParams(Scene scene, FilePath sceneFilePath, TextureSlot textureSlot) {
            Scene = scene;
            SceneFilePath = sceneFilePath;
            TextureSlot = textureSlot;
        }
    }
}
