using Assimp;
using sybelio.IO;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Services;
using Connecter.Model;
using Connecter.Components.ModelsVisualizer.Assimp;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Exports every texture map of the model at mFilePath as PNG files, laid out as &lt;chosen
    /// folder&gt;/&lt;model file name without extension&gt;/&lt;material
    /// name&gt;/&lt;material&gt;_&lt;texture type&gt;.png.
    /// </summary>
    internal class ExportMapsFromAssimpSupportedAssetAction
    {
        // A reference to the file system
        readonly IFileSystem mFileSystem;

        // A reference to the folder browser dialog service
        readonly IFolderBrowserDialog mFolderBrowserDialog;

        // A reference to the image previews generator.
        readonly IImagePreviewsGenerator mImagePreviesGenerator;

        // A reference to the file path
        readonly FilePath mFilePath;

        // The scene
        Scene mScene;

        /// <summary>
        /// Creates a new instance of the <see cref="ExportMapsFromAssimpSupportedAssetAction"/> class.
        /// </summary>
        public ExportMapsFromAssimpSupportedAssetAction(
            IFileSystem fileSystem, 
            IFolderBrowserDialog folderBrowserDialog,
            IImagePreviewsGenerator imagePreviesGenerator,
            FilePath filePath)
        {
            mFileSystem = fileSystem;
            mFolderBrowserDialog = folderBrowserDialog;
            mImagePreviesGenerator = imagePreviesGenerator;
            mFilePath = filePath;
        }

        /// <summary>
        /// Executes the action
        /// </summary>
        public async void Execute()
        {
            // Select the target folder
            var directoryPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder")
                .ConfigureAwait(false);
            // A null or empty path ends the action before the scene is loaded or anything is
            // written. Because the awaits use ConfigureAwait(false), the steps after the dialog
            // may run off the UI thread.
            if (directoryPath.IsNullOrEmpty())
                // Either no directory was selected or the browse for folder dialog failed
                return;

            // Load the scene
            var sceneResult = await LoadSceneAsync().ConfigureAwait(false);
            // The model folder is created only after the scene has loaded, so a scene that fails
            // to load leaves nothing on disk.
            if (!sceneResult.HasScene)
                // The scene could not be loaded.
                return;

            // Store the scene
            mScene = sceneResult.Scene;

            // Get the directory path for the textures
            var texturesDirectoryPath = directoryPath.GetChildDirectoryPath(mFilePath.FileName.NameWithoutExtension);

            // Create the textures directory if it doesn't already exist
            await mFileSystem.CreateDirectoryIfNotExistsAsync(texturesDirectoryPath)
                .ConfigureAwait(false);

            // Export the textures
            await ExportTexturesAsync(texturesDirectoryPath).ConfigureAwait(false);
        }

        /// <summary>
        /// Loading uses CancellationToken.None, so it cannot be cancelled once started.
        /// </summary>
        private async Task<LoadAssimpSceneResult> LoadSceneAsync()
        {
            // Load the scene
            var action = new LoadAssimpSceneAction(
                mFileSystem,
                new LoadAssimpSceneActionParams(
                    source: AssimpSceneSource.ForFilePath(mFilePath),
                    cancellationToken: System.Threading.CancellationToken.None));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Requires mScene, which Execute stores before calling this.
        /// </summary>
        private async Task ExportTexturesAsync(DirectoryPath directoryPath)
        {
            // Export for each material
            var materials = mScene.EnumerateMaterials();
            // Materials are exported one after another, and each is awaited, so only one texture
            // is written at a time.
            foreach (var material in materials)
                await ExportForMaterialAsync(directoryPath, material)
                    .ConfigureAwait(false);
        }

        private async Task ExportForMaterialAsync(DirectoryPath directoryPath, Material material)
        {
            // Get the material textures
            var allMaterialTextures = material.GetAllMaterialTextures();

            // Export each material texture from assimp
            foreach (var textureSlot in allMaterialTextures)
            {
                // The try sits inside the loop, so a failing slot, including a failure to create
                // its material folder, skips only that slot. The remaining slots and materials are
                // still exported.
                try
                {
                    // Get the texture source
                    var getTextureSourceResult = await GetTextureSourceForSlotAsync(textureSlot)
                        .ConfigureAwait(false);
                    if (!getTextureSourceResult.IsSuccessful)
                        // Failed to get the texture source
                        continue;

                    // Get the texture source
                    var textureSource = getTextureSourceResult.TextureSource;

                    // Export the texture from the texture source
                    await ExportAsync(material, directoryPath, textureSource, textureSlot)
                        .ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A texture that fails to export is skipped
                }
            }
        }

        private async Task ExportAsync(Material material, DirectoryPath directoryPath, TextureSource textureSource, TextureSlot slot)
        {
            // Get the material name as a single file name component.
            var materialName = ToFileNameComponent(material.Name);

            // Get the directory path where the textures will be saved.
            var directoryPathOfTextures = directoryPath.GetChildDirectoryPath(materialName);

            // Create the directory if it doesn't already exist.
            await mFileSystem.CreateDirectoryIfNotExistsAsync(directoryPathOfTextures)
                .ConfigureAwait(false);

            // Export according to the texture source type
            var textureSourceType = textureSource.Type;
            // Source types other than these three export nothing. The material folder has already
            // been created, so it can be left empty.
            switch (textureSourceType)
            {
                case TextureSourceType.FilePath:
                    await ExportFromFilePathAsync(materialName, directoryPathOfTextures, textureSource.FilePath, slot)
                        .ConfigureAwait(false);
                    break;

                case TextureSourceType.Bitmap:
                    await SaveBitmapAsync(materialName, directoryPathOfTextures, textureSource.Bitmap, slot)
                        .ConfigureAwait(false);
                    break;

                case TextureSourceType.BitmapData:
                    await ExportFromBitmapDataSync(materialName, directoryPathOfTextures, textureSource.BitmapData, slot)
                        .ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Maps a material name to one path segment. A null name becomes an empty string. Invalid
        /// characters become '_', so "a/b:c" becomes "a_b_c". A name made only of dots is fully
        /// replaced, so ".." becomes "__", while "a.." is kept as it is.
        /// </summary>
        private static string ToFileNameComponent(string name)
        {
            // Replace characters that are not allowed in a file name, including path separators
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            var component = new string((name ?? string.Empty)
                .Select(c => invalidChars.Contains(c) ? '_' : c)
                .ToArray());

            // A name made only of dots would refer to the current or parent directory
            if (component.Length > 0 && component.Trim('.').Length == 0)
                component = component.Replace('.', '_');

            return component;
        }

        /// <summary>
        /// The raw data is decoded with its own format. If decoding fails, the slot is skipped
        /// without writing a file.
        /// </summary>
        private async Task ExportFromBitmapDataSync(string materialName, DirectoryPath directoryPath, TextureSourceImageData bitmapData, TextureSlot slot)
        {
            // Generate the preview
            var generateResult = await (mImagePreviesGenerator.GenerateImageFullSizePreviewAsync(bitmapData.Data, bitmapData.Format))
                .ConfigureAwait(false);
            if (!generateResult.IsSuccessful)
                // Could not generate the preview
                return;

            // Save the bitmap
            await SaveBitmapAsync(materialName, directoryPath, generateResult.Bitmap, slot)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The image file is decoded and saved again as PNG. If decoding fails, nothing is written
        /// for this slot.
        /// </summary>
        private async Task ExportFromFilePathAsync(string materialName, DirectoryPath directoryPath, FilePath filePath, TextureSlot slot)
        {
            // Generate the preview
            var generateResult = await (mImagePreviesGenerator.GenerateImageFullSizePreviewAsync(filePath))
                .ConfigureAwait(false);
            if (!generateResult.IsSuccessful)
                // Could not generate the preview
                return;

            // Save the bitmap
            await SaveBitmapAsync(materialName, directoryPath, generateResult.Bitmap, slot)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The file name joins the material name and the slot's texture type. For example, material
        /// "Wood" with a Diffuse slot gives "Wood_Diffuse.png".
        /// </summary>
        private async Task SaveBitmapAsync(string materialName, DirectoryPath directoryPath, BitmapSource bitmap, TextureSlot slot)
        {
            // Get the file path where the file will be saved
            var filePath = directoryPath
                .GetFilePath(
                    fileName: $"{materialName}_{slot.TextureType}",
                    extensions: FileExtensions.PNG);

            // Get the next available file
            filePath = mFileSystem.GetNextAvailableFilePath(filePath);

            // Save the bitmap
            await bitmap.SaveAsync(
                mFileSystem,
                filePath,
                BitmapSourceSaveFormat.Png,
                BitmapSourceSaveQuality.Mid)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Texture resolution uses the scene stored in mScene together with the model's file path.
        /// This means it must only run after Execute has stored the scene.
        /// </summary>
        private async Task<GetTextureSourceForSlotResult> GetTextureSourceForSlotAsync(TextureSlot slot)
        {
            // Get the result
            var action = new GetTextureSourceForSlotAction(
                this.mFileSystem,
                new GetTextureSourceForSlotActionParams(
                    scene: this.mScene,
                    sceneFilePath: this.mFilePath,
                    textureSlot: slot));

            // Get the result
            var result = await action.ExecuteAsync()
                .ConfigureAwait(false);

            return result;
        }
    }
}
