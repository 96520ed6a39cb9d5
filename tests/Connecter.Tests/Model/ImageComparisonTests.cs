using System.Drawing;
using System.Linq;
using Connecter.Model;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The percentage comparison the image comparer (duplicate finder) runs on two pictures.
    /// </summary>
    public class ImageComparisonTests
    {
        private static Bitmap Picture()
        {
            var bitmap = new Bitmap(40, 20);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Blue, 0, 0, 10, 20);
            }
            return bitmap;
        }

        [Fact]
        public void ATurnedCopy_MatchesOnlyInTheTurnThatUndoesIt()
        {
            using (var first = Picture())
            using (var turned = Picture())
            {
                turned.RotateFlip(RotateFlipType.Rotate90FlipNone);

                var manager = DifferencesManager.CreateAsync(first, turned, true, false, 3).GetAwaiter().GetResult();
                var results = manager.GetDifferenceResults().ToDictionary(r => r.TransformationType);

                Assert.Equal(4, results.Count);
                Assert.Equal(0f, results[TransformationType.Rotation90].DifferencePercentage);
                Assert.True(results[TransformationType.Rotation0].DifferencePercentage > 10f);
                // Same colours in any orientation.
                Assert.True(results[TransformationType.Rotation0].BhattacharyyaPercentage < 1f);
            }
        }
    }
}
