using System.IO;
using Sybelio.FileFormats.C4D;
using Xunit;

namespace Connecter.Tests.FileFormats
{
    /// <summary>
    /// The rules of the C4D preview that hold without its native helper (not shipped here).
    /// </summary>
    public class C4DPreviewTests
    {
        [Fact]
        public void AMissingFileIsRefusedAndTheEmptyPreviewNeverCallsTheNativeHelper()
        {
            Assert.Throws<FileNotFoundException>(() => C4DFilePreview.CreatePreviewFromFile(Path.Combine(Path.GetTempPath(), "missing-scene.c4d")));

            var empty = C4DFilePreview.Empty;
            Assert.True(empty.IsEmpty);
            Assert.Empty(empty.Pixels);
            Assert.Empty(empty.GetPixelColor(0, 0));
            empty.Dispose();
        }
    }
}
