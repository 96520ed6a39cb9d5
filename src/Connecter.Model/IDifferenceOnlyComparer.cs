/*
 * Same shape as IDifferenceComparer, but its DifferenceResult property has the type
 * DifferenceOnlyResult.
 */
using System.Threading.Tasks;

namespace Connecter.Model
{
    internal interface IDifferenceOnlyComparer
    {
        DifferenceOnlyResult DifferenceResult { get; set; }

        Task CalculateDifferencesAsync( byte threshold );
    }
}
