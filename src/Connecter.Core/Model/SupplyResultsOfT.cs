using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    /// <summary>
    /// The results of one supply (search) run, each with its weight.
    /// </summary>
    public class SupplyResults<T>
    {
        public IEnumerable<SupplyResult<T>> Results { get; private set; }

        public SupplyResults(IEnumerable<SupplyResult<T>> results)
        {
            Results = results.ToArray();
        }
    }
}
