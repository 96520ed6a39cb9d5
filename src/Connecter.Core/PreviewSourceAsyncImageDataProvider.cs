/*
 * Defines the result of an asynchronous image fetch and a provider that produces it. A result
 * carries encoded bytes with their format, a ready bitmap, or neither, and HasImageData and
 * HasBitmap tell which. The provider stores a declared format and a delegate, and each
 * GetImageDataAsync call runs that delegate with the caller's cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public class GetImageDataProviderResult
    {
        private GetImageDataProviderResult() { }

        public GetImageDataProviderResult(byte[] imageData, Connecter.IO.FileExtension format)
        {
            ImageData = imageData;
            Format = format;
        }

        /// <summary>
        /// Shared instance with nothing set, so both HasBitmap and HasImageData return false.
        /// </summary>
        public static readonly GetImageDataProviderResult WithoutImageData = new GetImageDataProviderResult();

        public static GetImageDataProviderResult WithData(byte[] data, Connecter.IO.FileExtension format)
        {
            return new GetImageDataProviderResult(data, format);
        }

        public static GetImageDataProviderResult WithBitmap(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            // ImageData stays null and Format unset, so HasImageData is false for a bitmap result.
            return new GetImageDataProviderResult() { Bitmap = bitmap };
        }

        public bool HasBitmap { get { return this.Bitmap != null; } }
        public bool HasImageData { get { return this.ImageData != null; } }

        public byte[] ImageData { get; private set; }
        public Connecter.IO.FileExtension Format { get; private set; }
        public System.Windows.Media.Imaging.BitmapSource Bitmap { get; private set; }
    }

  
    public class PreviewSourceAsyncImageDataProvider : IPreviewSourceAsyncImageDataProvider
    {
        public PreviewSourceAsyncImageDataProvider(Connecter.IO.FileExtension format, Func<CancellationToken,Task<GetImageDataProviderResult>> getDataAsyncAction)
        {
            this.Format = format;
            this.mGetDataAsyncAction = getDataAsyncAction;
        }

        public Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation)
        {
            // Nothing is cached, so every call runs the delegate again.
            return mGetDataAsyncAction(cancellation);
        }

        public Connecter.IO.FileExtension Format { get; private set; }

        private readonly Func<CancellationToken,Task<GetImageDataProviderResult>> mGetDataAsyncAction;
    }
}
