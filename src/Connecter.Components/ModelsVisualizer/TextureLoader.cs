/*
 * Turns a texture source (a file path, encoded bitmap data, or a WPF BitmapSource) into an OpenGL
 * texture wrapped in a TextureLoadResult. Files and encoded data are first decoded by the image
 * previews generator into a full-size bitmap, whose pixels ProcessResult uploads; a BitmapSource
 * skips the generator and is uploaded straight from its pixels. Every upload passes the
 * FlipImagesVertically option. Synchronous and asynchronous entry points mirror each other, and
 * the two LoadTextureFromSource methods turn any exception into an error result instead of
 * throwing.
 */
using Connecter.IO;
using Connecter.Model;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
    internal class TextureLoader
    {
        private readonly IImagePreviewsGenerator mPreviewsGenerator;
        private readonly TextureLoadOptions mLoadOptions;
        private readonly ImageGenerationOptions mImageGenerationOptions;

        public TextureLoader(IImagePreviewsGenerator previewsGenerator, TextureLoadOptions loadOptions)
        {
            mPreviewsGenerator = previewsGenerator;
            mLoadOptions = loadOptions;
            // Decoding keeps the image unconverted and uses a transparent background, as set by
            // these two options.
            mImageGenerationOptions = new ImageGenerationOptions(
                ImageConversionOptions.None,
                ImageTransparencyOptions.UseTransparentBackgound);
        }

        public TextureLoadResult LoadTextureFromSource(TextureSource textureSource)
        {
            TextureLoadResult result = null;
            try
            {
                // The source's Type picks the branch. An unknown type throws
                // NotSupportedException, which the catch below turns into an error result, just as
                // it does for a null source or a failed load.
                switch (textureSource.Type)
                {
                    case TextureSourceType.FilePath:
                        result = LoadTextureFromFile(textureSource.FilePath);
                        break;
                    case TextureSourceType.BitmapData:
                        result = LoadTextureFromBitmapData(textureSource);
                        break;
                    case TextureSourceType.Bitmap:
                        result = LoadTextureFromBitmap(textureSource.Bitmap);
                        break;
                    default:
                        throw new NotSupportedException("TextureSourceType not supported");
                }
            }
            catch (Exception e)
            {
                result = TextureLoadResult.FromUnexpectedError(e);
            }
            return result;
        }

        public TextureLoadResult LoadTextureFromStream(Stream stream, FileExtension format)
        {
            // Blocks on the generator's task, so a failure surfaces wrapped in an
            // AggregateException, which LoadTextureFromSource still catches.
            GeneratePreviewResult result = mPreviewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, mImageGenerationOptions, CancellationToken.None).Result;
            return ProcessResult(result);
        }

        public TextureLoadResult LoadTextureFromBitmap(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            // No preview generation here: the bitmap's pixels go directly to a new GL loader.
            GlTexture2D texture = CreateLoader().LoadTextureFromPixels(bitmap.ReadPixels(), mLoadOptions.FlipImagesVertically);
            return TextureLoadResult.WithTexture(texture);
        }

        public TextureLoadResult LoadTextureFromFile(FilePath filePath)
        {
            GeneratePreviewResult result = mPreviewsGenerator.GenerateImageFullSizePreviewAsync(filePath, mImageGenerationOptions).Result;
            return ProcessResult(result);
        }

        public async Task<TextureLoadResult> LoadTextureFromSourceAsync(TextureSource textureSource)
        {
            TextureLoadResult result = null;

            try
            {
                // Same dispatch as the synchronous version, but each branch is awaited, so
                // exceptions arrive unwrapped and still end as FromUnexpectedError.
                switch (textureSource.Type)
                {
                    case TextureSourceType.FilePath:
                        result = await LoadTextureFromFileAsync(textureSource.FilePath);
                        break;
                    case TextureSourceType.BitmapData:
                        result = await LoadTextureFromBitmapDataAsync(textureSource);
                        break;
                    case TextureSourceType.Bitmap:
                        result = await LoadTextureFromBitmapAsync(textureSource.Bitmap);
                        break;
                    default:
                        throw new NotSupportedException("TextureSourceType not supported");
                }
            }
            catch(Exception e)
            {
                result = TextureLoadResult.FromUnexpectedError(e);
            }
            return result;
        }

        public async Task<TextureLoadResult> LoadTextureFromFileAsync(FilePath filePath)
        {
            GeneratePreviewResult result = await mPreviewsGenerator.GenerateImageFullSizePreviewAsync(filePath, mImageGenerationOptions);
            return ProcessResult(result);
        }

        public async Task<TextureLoadResult> LoadTextureFromBitmapAsync(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            GlTexture2D texture = await CreateLoader().LoadTextureFromPixelsAsync(bitmap.ReadPixels(), mLoadOptions.FlipImagesVertically);
            return TextureLoadResult.WithTexture(texture);
        }

        public Task<TextureLoadResult> LoadTextureFromStreamAsync(Stream stream, FileExtension format)
        {
            return LoadMapFromStreamAsync(stream, format);
        }

        private async Task<TextureLoadResult> LoadMapFromStreamAsync(Stream stream, FileExtension format)
        {
            // With CancellationToken.None, the decode cannot be cancelled once started.
            GeneratePreviewResult result = await mPreviewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, mImageGenerationOptions, CancellationToken.None);
            return ProcessResult(result);
        }

        private TextureLoadResult LoadTextureFromBitmapData(TextureSource textureSource)
        {
            // OnBitmapDataAsStream hands the data to the callback as a stream and returns the
            // callback's result. The format is read from BitmapData rather than from a file
            // extension.
            return textureSource.OnBitmapDataAsStream(stream => LoadTextureFromStream(stream, textureSource.BitmapData.Format));
        }

        private Task<TextureLoadResult> LoadTextureFromBitmapDataAsync(TextureSource textureSource)
        {
            return textureSource.OnBitmapDataAsStreamAsync(async stream => await LoadTextureFromStreamAsync(stream, textureSource.BitmapData.Format));
        }

        private TextureLoadResult ProcessResult(GeneratePreviewResult generatePreviewResult)
        {
            TextureLoadResult result = null;
            // A failed decode yields ReadingImageFailed with no exception details. On success the
            // generated bitmap's pixels are uploaded synchronously, even when this is reached from
            // the async paths.
            if (generatePreviewResult.IsSuccessful)
            {
                BitmapPixelData pixelData = generatePreviewResult.Bitmap.ReadPixels();
                GlTexture2D texture = CreateLoader().LoadTextureFromPixels(pixelData, mLoadOptions.FlipImagesVertically);
                result = TextureLoadResult.WithTexture(texture);
            }
            else
            {
                result = TextureLoadResult.ReadingImageFailed;
            }

            return result;
        }

        private GLPbrTextureLoader CreateLoader()
        {
            // A new loader is built on every call; none is kept between loads.
            return new GLPbrTextureLoader(false, null);
        }
    }
}
