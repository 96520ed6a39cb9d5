/*
 * Common pattern contract: its entries, an active flag, an emptiness test, and equality against
 * another pattern.
 */
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
    public interface IMatchPattern
    {
		IEnumerable<IMatchPatternEntry> PatternEntries
		{
			get;
        }

		bool IsActive
		{
			get;
			set;
		}

		bool IsEmpty
        {
			get;
        }

		bool Equals(IMatchPattern other);
    }
}
