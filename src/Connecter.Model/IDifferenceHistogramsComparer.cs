/*
 * Comparer contract that pairs a parameterless async histogram calculation with a settable
 * DifferenceHistogramsResult property.
 */
using System.Threading.Tasks;
namespace Connecter.Model
{
    internal interface IDifferenceHistogramsComparer
    {
        DifferenceHistogramsResult DifferenceHistogramsResult { get; set; }

        Task CalculateDifferenceHistogramsAsync();
    }
}
