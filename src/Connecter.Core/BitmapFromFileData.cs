/*
 * Pairs a decoded bitmap with the file name it came from, and describes where a preview image
 * comes from. A PreviewSource holds exactly one of four payloads (a file path, an item preview,
 * raw bytes with their format, or an async data provider), and Type records which one was set
 * while the other payload properties stay null. The static factories only forward to the matching
 * constructors. The None instance and a null reference both count as no preview through the
 * extension checks.
 */
using System;

namespace Connecter
{
    public class BitmapFromFileData
    {
        public BitmapFromFileData(System.Windows.Media.Imaging.BitmapSource bitmap, Connecter.IO.FileName bitmapFileName)
        {
            this.Bitmap = bitmap;
            this.FileName = bitmapFileName;
        }

        public System.Windows.Media.Imaging.BitmapSource Bitmap { get; private set; }
        public Connecter.IO.FileName FileName { get; private set; }
    }    public class PreviewSource
    {
        /// <summary>
        /// Reached only through the None field below, which sets Type in its initializer and leaves
        /// every payload property null.
        /// </summary>
        private PreviewSource() { }

        public PreviewSource(Connecter.IO.FilePath imageFilePath)
        {
            this.ImageFilePath = imageFilePath;
            Type = PreviewSourceType.ImageFilePath;
        }

        public PreviewSource(Connecter.Model.BusinessObjects.IItemPreview preview)
        {
            this.Preview = preview;
            Type = PreviewSourceType.Preview;
        }

        public PreviewSource(byte[] bitmapData, Connecter.IO.FileExtension format)
        {
            // Bytes and format are wrapped together here, so ImageData is the only property that
            // carries them.
            ImageData = new PreviewSourceImageData(bitmapData, format);
            Type = PreviewSourceType.ImageData;
        }

        public PreviewSource(IPreviewSourceAsyncImageDataProvider asyncImageDataProvider)
        {
            this.AsyncImageDataProvider = asyncImageDataProvider;
            Type = PreviewSourceType.AsynImageDataProvider;
        }

        public static PreviewSource FromFilePath(Connecter.IO.FilePath imageFilePath)
        {
            return new PreviewSource(imageFilePath);
        }

        public static PreviewSource FromBitmapData(byte[] bitmapData, Connecter.IO.FileExtension format)
        {
            return new PreviewSource(bitmapData, format);
        }

        public static PreviewSource FromPreview(Connecter.Model.BusinessObjects.IItemPreview preview) 
        {
            return new PreviewSource(preview);
        }

        public static PreviewSource ForAsyncImageDataProvider(IPreviewSourceAsyncImageDataProvider provider)
        {
            return new PreviewSource(provider);
        }

        public Connecter.IO.FilePath ImageFilePath { get; private set; }
        public Connecter.Model.BusinessObjects.IItemPreview Preview { get; private set; }
        public PreviewSourceImageData ImageData { get; private set; }
        public IPreviewSourceAsyncImageDataProvider AsyncImageDataProvider { get; private set; }
        public PreviewSourceType Type { get; private set; }

        public static readonly PreviewSource None = new PreviewSource() { Type = PreviewSourceType.None };
    }    public static class PreviewSourceExtensions
    {
        public static bool IsNullOrNone(this PreviewSource source)
        {
            // Compares Type rather than the reference to None, so any instance whose Type is None
            // also returns true.
            return source == null || source.Type == PreviewSourceType.None;
        }

        public static bool IsNotNullOrNone(this PreviewSource source)
        {
            return !source.IsNullOrNone();
        }
    }
}
