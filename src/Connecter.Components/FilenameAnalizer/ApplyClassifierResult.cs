/*
 * Carries the outcome of one classification attempt, including whether the output token merged
 * several input tokens.
 */
namespace Connecter.Components.FilenameAnalizer
{
    internal class ApplyClassifierResult
    {
        public bool IsClassifierApplied { get; set; }

        public Token OutputToken { get; set; }

        public bool IsOutputFromMultipleTokens { get; set; }

        public int OutputFromMultipleTokensCount { get; set; }
    }
}
