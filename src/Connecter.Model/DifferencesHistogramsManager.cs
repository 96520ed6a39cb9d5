using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    /// <summary>
    /// Compares the brightness histograms of two images (channels weighted as the eye sees them);
    /// pixel positions play no part. A manager is only reachable once the comparison has run.
    /// </summary>
    internal class DifferencesHistogramsManager
    {
        private readonly IDifferenceHistogramsComparer mComparer;

        public static async Task<DifferencesHistogramsManager> CreateAsync(BitmapSource firstImage, BitmapSource secondImage)
        {
            var first = await BitmapConverter.BitmapFromSourceAsync(firstImage).ConfigureAwait(false);
            var second = await BitmapConverter.BitmapFromSourceAsync(secondImage).ConfigureAwait(false);

            var manager = new DifferencesHistogramsManager(new DifferenceHistogramsComparerWeightedChanels(first, second));
            await manager.mComparer.CalculateDifferenceHistogramsAsync().ConfigureAwait(false);

            first.Dispose();
            second.Dispose();

            return manager;
        }

        private DifferencesHistogramsManager(IDifferenceHistogramsComparer comparer)
        {
            mComparer = comparer;
        }

        public DifferenceHistogramsResult GetDifferenceHistogramsResult()
        {
            return mComparer.DifferenceHistogramsResult;
        }
    }
}
