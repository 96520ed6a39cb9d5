/*
 * Loads the texture for one material slot in two stages: GetTextureSourceForSlotAction first
 * resolves the slot to a TextureSource, then a TextureLoader reads that source into a texture. The
 * second stage runs only when the first succeeds; otherwise the first stage's exception is
 * forwarded. The sync and async entry points follow the same path, and any exception thrown along
 * it is caught and returned as a failed LoadTextureForSlotResult. Both stage objects are created
 * fresh on every call, so an instance keeps no state beyond its constructor arguments.
 */
using System;
using System.Threading.Tasks;
using Sybelio.OpenGL;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class LoadTextureForSlotAction {
        readonly IFileSystem mFileSystem;
        /// <summary>
        /// Passed on to each TextureLoader this action creates; not used otherwise.
        /// </summary>
        readonly Model.IImagePreviewsGenerator mImagePreviesGenerator;
        readonly LoadTextureForSlotActionParams mParams;

        public LoadTextureForSlotAction(IFileSystem fileSystem, Model.IImagePreviewsGenerator imagePreviesGenerator, LoadTextureForSlotActionParams prms) {
            mFileSystem = fileSystem;
            mImagePreviesGenerator = imagePreviesGenerator;
            mParams = prms;
        }
        
        public LoadTextureForSlotResult Execute() {
            LoadTextureForSlotResult result = null;

            try {
                GetTextureSourceForSlotResult getTextureSourceResult = GetTextureSource();

                // A source lookup that did not succeed is reported with whatever exception that
                // lookup recorded.
                if (getTextureSourceResult.IsSuccessful) {
                    result = LoadTexture(getTextureSourceResult);
                }
                else {
                    result = LoadTextureForSlotResult.Failed(getTextureSourceResult.Exception);
                }
            }
            catch (Exception ex) {
                result = LoadTextureForSlotResult.Failed(ex);
            }

            return result;
        }

        public async Task<LoadTextureForSlotResult> ExecuteAsync() {
            LoadTextureForSlotResult result = null;

            try {
                GetTextureSourceForSlotResult getTextureSourceResult = await GetTextureSourceAsync();

                if (getTextureSourceResult.IsSuccessful) {
                    result = await LoadTextureAsync(getTextureSourceResult);
                }
                else {
                    result = LoadTextureForSlotResult.Failed(getTextureSourceResult.Exception);
                }
            }
            catch (Exception ex) {
                result = LoadTextureForSlotResult.Failed(ex);
            }

            return result;
        }

        GetTextureSourceForSlotResult GetTextureSource() {
            var action = new GetTextureSourceForSlotAction(mFileSystem, CreateLoadParams());
            return action.Execute();
        }

        async Task<GetTextureSourceForSlotResult> GetTextureSourceAsync() {
            var action = new GetTextureSourceForSlotAction(mFileSystem, CreateLoadParams());
            return await action.ExecuteAsync();
        }

        LoadTextureForSlotResult LoadTexture(GetTextureSourceForSlotResult getTextureSourceResult) {
            var loader = CreateLoader();
            TextureLoadResult loadResult = loader.LoadTextureFromSource(getTextureSourceResult.TextureSource);
            return ProcessLoadResult(loadResult);
        }

        async Task<LoadTextureForSlotResult> LoadTextureAsync(GetTextureSourceForSlotResult getTextureSourceResult) {
            var loader = CreateLoader();
            TextureLoadResult loadResult = await loader.LoadTextureFromSourceAsync(getTextureSourceResult.TextureSource);
            return ProcessLoadResult(loadResult);
        }

        TextureLoader CreateLoader() {
            // Every load flips images vertically, for file and embedded sources alike.
            return new TextureLoader(mImagePreviesGenerator, TextureLoadOptions.WithFlipImagesVertically());
        }
        
        /// <summary>
        /// Maps the loader's outcome onto this action's result type, keeping the texture on success
        /// and the exception on failure.
        /// </summary>
        LoadTextureForSlotResult ProcessLoadResult(TextureLoadResult loadResult) {
            if (loadResult.IsSuccessful) {
                return LoadTextureForSlotResult.Successful(loadResult.Texture);
            }
            else {
                return LoadTextureForSlotResult.Failed(loadResult.Exception);
            }    
        }

        GetTextureSourceForSlotActionParams CreateLoadParams() {
            // Copies the three values field by field into the params type the source lookup
            // expects; the two params classes hold the same data.
            return new GetTextureSourceForSlotActionParams(mParams.Scene, mParams.SceneFilePath, mParams.TextureSlot);
        }
    }
}
