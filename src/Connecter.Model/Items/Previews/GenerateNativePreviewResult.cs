/*
 * Describes the outcome of a native preview run. The constructor and setters are private, so
 * instances come only from the two factory methods. Failed sets only a status and leaves the
 * preview and bitmap null. Successful stores both with a Successful status. HasNativePreview is
 * derived from whether a preview is present.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
    class GenerateNativePreviewResult
    {
        public static GenerateNativePreviewResult Failed(GenerateNativePreviewStatus status)
        {
            return new GenerateNativePreviewResult()
            {
                Status = status
            };
        }

        public static GenerateNativePreviewResult Successful(
            NativeImagePreview nativePreview,
            System.Windows.Media.Imaging.BitmapSource bitmap
        )
        {
            return new GenerateNativePreviewResult()
            {
                NativePreview = nativePreview,
                Bitmap = bitmap,
                Status = GenerateNativePreviewStatus.Successful
            };
        }

        public bool HasNativePreview
        {
            get { return NativePreview != null; }
        }

        public GenerateNativePreviewStatus Status
        {
            get;
            private set;
        }

        public NativeImagePreview NativePreview
        {
            get;
            private set;
        }

        public System.Windows.Media.Imaging.BitmapSource Bitmap
        {
            get;
            private set;
        }

        private GenerateNativePreviewResult()
        {
        }
    }
}
