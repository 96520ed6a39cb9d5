/*
 * Comparer contract that pairs an async difference calculation, thresholded by a byte (0–255),
 * with a settable DifferenceResult.
 */
using System.Threading.Tasks;
namespace Connecter.Model
{
    internal interface IDifferenceComparer
    {
        DifferenceResult DifferenceResult { get; set; }

        Task CalculateDifferencesAsync( byte threshold );
    }
}
