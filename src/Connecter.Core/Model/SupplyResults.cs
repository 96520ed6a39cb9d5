/*
 * Factory helpers build a SupplyResults<T>, either from results that are already wrapped, or by
 * wrapping each plain item in a SupplyResult<T> with a float value of 0f.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
	public static class SupplyResults
	{
		public static SupplyResults<T> Create<T>(IEnumerable<SupplyResult<T>> results)
		{
			return new SupplyResults<T>(results);
		}

		public static SupplyResults<T> Create<T>(IEnumerable<T> results)
		{
			return new SupplyResults<T>(results.Select(r => new SupplyResult<T>(r, 0f)));
		}

	}
	
}
