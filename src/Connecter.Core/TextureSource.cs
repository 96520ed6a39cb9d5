using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// Where a texture is loaded from: a file, a bitmap already loaded, or encoded image data (for
    /// example an archive entry or a texture embedded in a model); only the member matching
    /// <see cref="Type"/> is filled in.
    /// </summary>
    public sealed class TextureSource
    {
        public static readonly TextureSource None = new TextureSource();

        public TextureSourceType Type { get; private set; }

        public FilePath FilePath { get; private set; }

        public BitmapSource Bitmap { get; private set; }

        public TextureSourceImageData BitmapData { get; private set; }

        private TextureSource()
        {
            Type = TextureSourceType.None;
        }

        public TextureSource(FilePath filePath)
        {
            Type = TextureSourceType.FilePath;
            FilePath = filePath;
        }

        public TextureSource(BitmapSource bitmap)
        {
            Type = TextureSourceType.Bitmap;
            Bitmap = bitmap;
        }

        public TextureSource(TextureSourceImageData bitmapData)
        {
            Type = TextureSourceType.BitmapData;
            BitmapData = bitmapData;
        }

        public static TextureSource FromFilePath(FilePath filePath) => new TextureSource(filePath);

        public static TextureSource FromBitmap(BitmapSource bitmap) => new TextureSource(bitmap);

        public static TextureSource FromBitmapData(byte[] data, FileExtension format) => new TextureSource(new TextureSourceImageData(data, format));

        /// <summary>
        /// Runs <paramref name="func"/> on a stream over the encoded image data.
        /// </summary>
        public T OnBitmapDataAsStream<T>(Func<Stream, T> func)
        {
            using (var stream = new MemoryStream(BitmapData.Data, false))
            {
                return func(stream);
            }
        }

        public async Task<T> OnBitmapDataAsStreamAsync<T>(Func<Stream, Task<T>> func)
        {
            using (var stream = new MemoryStream(BitmapData.Data, false))
            {
                return await func(stream).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Encoded image data and the format (file extension) it is encoded in.
    /// </summary>
    public sealed class TextureSourceImageData
    {
        public byte[] Data { get; private set; }

        public FileExtension Format { get; private set; }

        public TextureSourceImageData(byte[] data, FileExtension format)
        {
            Data = data;
            Format = format;
        }
    }

    public static class TextureSourceExtensions
    {
        public static bool IsNullOrNone(this TextureSource source) => source == null || source.Type == TextureSourceType.None;

        public static bool IsNotNullOrNone(this TextureSource source) => !source.IsNullOrNone();

        public static bool IsFilePath(this TextureSource source) => source != null && source.Type == TextureSourceType.FilePath;
    }
}
