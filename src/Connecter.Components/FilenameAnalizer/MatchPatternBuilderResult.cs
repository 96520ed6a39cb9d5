/*
 * Carries the state of one pattern-building step: its status, the token lists still to process in
 * the next recursive call and the entries gathered so far. Once a build finishes with OK, it also
 * holds the pattern and the untouched input lists.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
    internal class MatchPatternBuilderResult
    {
        public PatternBuilderResultStatus Status { get; set; }

        public IReadOnlyList<Token> FilenameTokens { get; set; }

        public IReadOnlyList<Token> OtherFilenameTokens { get; set; }

        public List<Token> ProcessedFilenameTokens { get; set; }

        public List<Token> ProcessedOtherFilenameTokens { get; set; }

        public List<MatchPatternEntry> MatchPatternEntries { get; set; }

        public MatchPattern MatchPattern { get; set; }

        public MatchPatternBuilderResult()
        {
            ProcessedFilenameTokens = new List<Token>();
            ProcessedOtherFilenameTokens = new List<Token>();
        }
    }
}
