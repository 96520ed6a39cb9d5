/*
 * Turns one material texture slot of an imported scene into a TextureSource. TexturePathResolver
 * resolves the slot's file path against the scene file's directory. A successful resolution then
 * splits into two cases: an embedded texture looked up in the scene by index, or an external file
 * given by path. The synchronous and asynchronous entry points differ only in how the resolver is
 * awaited and share the same conversion steps. Every failure, thrown or reported, ends as a failed
 * GetTextureSourceForSlotResult carrying an exception.
 */
using System;
using System.Threading.Tasks;
using Assimp;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class GetTextureSourceForSlotAction {
        readonly IFileSystem mFileSystem;
        /// <summary>
        /// Holds the scene, the scene file path and the slot; the Scene and TextureSlot properties
        /// below only read through it.
        /// </summary>
        readonly GetTextureSourceForSlotActionParams mParams;

        Scene Scene {
            get { return mParams.Scene; }
        }

        TextureSlot TextureSlot {
            get { return mParams.TextureSlot; }
        }

        public GetTextureSourceForSlotAction(IFileSystem fileSystem, GetTextureSourceForSlotActionParams prms) {
            mFileSystem = fileSystem;
            mParams = prms;
        }

        public GetTextureSourceForSlotResult Execute() {
            GetTextureSourceForSlotResult result = null;

            // Any exception from resolving or converting is caught here, so callers get a failed
            // result instead of a throw.
            try {
                ResolveTexturePathResult resolveResult = ResolveTexturePath();
                result = ProcessResolveResult(resolveResult);
            }
            catch (Exception ex) {
                result = GetTextureSourceForSlotResult.Failed(ex);
            }
            
            return result;
        }

        public async Task<GetTextureSourceForSlotResult> ExecuteAsync() {
            GetTextureSourceForSlotResult result = null;

            try {
                ResolveTexturePathResult resolveResult = await ResolveTexturePathAsync();
                result = ProcessResolveResult(resolveResult);
            }
            catch (Exception ex) {
                result = GetTextureSourceForSlotResult.Failed(ex);
            }

            return result;
        }

        ResolveTexturePathResult ResolveTexturePath() {
            // The resolver receives the slot's path as written and the scene file's directory as
            // its root.
            var texturePathResolver = new TexturePathResolver(mFileSystem, new ResolveTexturePathParams(TextureSlot.FilePath, mParams.SceneFilePath.DirectoryPath));
            return  texturePathResolver.Resolve();
        }

        async Task<ResolveTexturePathResult> ResolveTexturePathAsync() {
            var texturePathResolver = new TexturePathResolver(mFileSystem, new ResolveTexturePathParams(TextureSlot.FilePath, mParams.SceneFilePath.DirectoryPath));
            return await texturePathResolver.ResolveAsync();
        }

        GetTextureSourceForSlotResult ProcessResolveResult(ResolveTexturePathResult resolveTexturePathResult) {
            // A failed resolution passes its own exception through unchanged.
            if (resolveTexturePathResult.IsSuccessful) {
                return ConvertTexturePathToTextureSource(resolveTexturePathResult.TexturePath);
            }
            else {
                return GetTextureSourceForSlotResult.Failed(resolveTexturePathResult.Exception);
            }
        }

        GetTextureSourceForSlotResult ConvertTexturePathToTextureSource(AssimpTexturePath texturePath) {
            if (texturePath.IsEmbedded) {
                return ConvertEmbeddedTextureWithIndex(texturePath.EmbeddedTextureIndex);
            }
            else {
                return GetTextureSourceForSlotResult.Successful(TextureSource.FromFilePath(texturePath.ExternalFilePath));
            }    
        }

        GetTextureSourceForSlotResult ConvertEmbeddedTextureWithIndex(int textureIndex) {
            // Starts as a TextureDataNotAvailable failure, which is returned when the scene has no
            // textures or the index is out of range; for example, index 3 in a scene with
            // TextureCount 3 skips the branch and returns this.
            GetTextureSourceForSlotResult result = GetTextureSourceForSlotResult.Failed(new TextureDataNotAvailable(TextureSlot.FilePath));

            if (Scene.HasTextures && textureIndex < Scene.TextureCount) {
                EmbeddedTexture texture = Scene.Textures[textureIndex];

                // Only compressed embedded data is converted; an embedded texture without
                // compressed data gets the same TextureDataNotAvailable failure.
                if (texture.HasCompressedData) {
                    result = ConvertEmbeddedTexture(texture);
                }
                else {
                    result = GetTextureSourceForSlotResult.Failed(new TextureDataNotAvailable(TextureSlot.FilePath));
                }
            }

            return result;
        }

        GetTextureSourceForSlotResult ConvertEmbeddedTexture(EmbeddedTexture texture) {
            GetTextureSourceForSlotResult result = null;

            // The extension is derived from the format hint stored with the embedded texture. An
            // empty result means the format can't be named, and the texture fails with
            // UnknownTextureFormatException.
            FileExtension extension = StringUtil.MakeFileExtension(texture.CompressedFormatHint);

            if (extension.IsNotNullOrEmpty()) {
                result = GetTextureSourceForSlotResult.Successful(TextureSource.FromBitmapData(texture.CompressedData, extension));
            }
            else {
                result = GetTextureSourceForSlotResult.Failed(new UnknownTextureFormatException(TextureSlot.FilePath));
            }

            return result;
        }
    }
}
