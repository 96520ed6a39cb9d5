/*
 * Declares an asynchronous comparison of two WPF bitmaps under the given options, producing a
 * ComparisonResult.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public interface IImageComparer
    {
        Task<ComparisonResult> GetFullComparisonAsync(BitmapSource firstBitmapSource, BitmapSource secondBitmapSource, ComparisonOptions comparisonOptions);
    }
}
