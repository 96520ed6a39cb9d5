/*
 * Result of building preview match pattern pairs: the pairs plus an OK or Failed status. OK wraps
 * the given pairs in a new result. Failed is one shared instance holding an empty sequence, so
 * callers can check Status and still enumerate PatternPairs without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
	public class PatternBuilderServiceResult
	{
		//static members
		public static readonly PatternBuilderServiceResult Failed = new PatternBuilderServiceResult(Enumerable.Empty<PreviewsMatchPatternPair>(), PatternBuilderServiceResultStatus.Failed);

		//static method
		public static PatternBuilderServiceResult OK(IEnumerable<PreviewsMatchPatternPair> patternPairs)
		{
			return new PatternBuilderServiceResult(patternPairs, PatternBuilderServiceResultStatus.OK);
		}

		//members
		public IEnumerable<PreviewsMatchPatternPair> PatternPairs { get; private set; }
		public PatternBuilderServiceResultStatus Status { get; private set; }

		//constructors
		public PatternBuilderServiceResult(IEnumerable<PreviewsMatchPatternPair> patternPairs, PatternBuilderServiceResultStatus status)
		{
			PatternPairs = patternPairs;
			Status = status;
		}
	}
}
