/*
 * Extension helpers around IFilenameAnalizer and token lists. The Analize overloads turn a
 * FileName or DirectoryName into the analizer's text input. The Find and Contains helpers pick the
 * first classified token of a kind, and the Convert helpers reclassify tokens in place. GetGroup
 * and GetGroups split a token list into runs of consecutive tokens whose classifier types are in a
 * given set.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.FilenameAnalizer
{
    /// <summary>
    /// Default turns on MergeUnclassifiedTokens and leaves the three Disable flags false, whereas
    /// the parameterless constructor leaves all four false.
    /// </summary>
    public class AnalizeFilenameOptions
    {
        public static AnalizeFilenameOptions Default()
        {
            return new AnalizeFilenameOptions
            {
                MergeUnclassifiedTokens = true
            };
        }

        public bool MergeUnclassifiedTokens { get; set; }
        public bool DisableNumberClassification { get; set; }
        public bool DisableTextureClassification { get; set; }
        public bool DisableDateClassification { get; set; }

        public AnalizeFilenameOptions()
        {
        }
    }

    public static class IFilenameAnalizerExtensions
    {
        public static IReadOnlyList<Token> Analize(
            this IFilenameAnalizer analizer, 
            FileName fileName, 
            AnalizeFilenameOptions options)
        {
            // Forwards the file's NameWithoutExtension to the analizer's text overload with the
            // same options.
            return analizer.Analize(fileName.NameWithoutExtension, options);
        }

        public static IReadOnlyList<Token> Analize(
            this IFilenameAnalizer analizer,
            DirectoryName directoryName,
            AnalizeFilenameOptions options)
        {
            return analizer.Analize(directoryName.Value, options);
        }

        public static ITokenClassifierDictionary GetDictionaryByClassifier(this IFilenameAnalizer analizer, ClassifierTypeID type)
        {
            // Returns the first dictionary whose Type equals the requested ID, or null when none
            // does.
            return analizer.Dictionaries.FirstOrDefault(r => r.Type == type);
        }

        public static Token FindSequentialNumberToken(this IEnumerable<Token> tokens)
        {
            // Returns null when no token qualifies; IsClassified is tested first, so
            // ClassifierType is read only on classified tokens.
            var token = tokens.FirstOrDefault(
                t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.SequentialNumber);
            return token;
        }

        public static Token FindPotentialSequenceNumberToken(this IEnumerable<Token> tokens)
        {
            // Same test as ClassifierTypeExtensions.IsPotentialSequentialNumber, applied in order;
            // the first classified token that passes is returned, or null.
            var token = tokens.FirstOrDefault(
                t => 
                    t.IsClassified &&
                    t.ClassifierType.Type == ClassifierTypeID.Number &&
                    ((NumberClassifier)t.ClassifierType).IsPotentialSequence);
            return token;
        }

        public static Token FindTextureToken(this IEnumerable<Token> tokens)
        {
            var token = tokens
                .Where(t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.Texture)
                .FirstOrDefault();
            return token;
        }

        public static bool ContainsTokenClassifiedAsSequentialNumber(this IEnumerable<Token> tokens)
        {
            var token = tokens.FindSequentialNumberToken();
            return token != null;
        }

        public static void ConvertNumberPatternEntriesToUnclassified(this IEnumerable<Token> tokens)
        {
            foreach (var token in tokens)
            {
                if (token.ClassifierType.Type == ClassifierTypeID.Number)
                {
                    // Every Number token is reclassified, including potential-sequence numbers.
                    token.ChangeClassifierTypeToUnclassified();
                }
            }
        }

        public static bool ConvertPotentialSequenceNumberToSequence(this IEnumerable<Token> tokens)
        {
            var potentialSequenceToken = tokens.FindPotentialSequenceNumberToken();
            // Only the first potential-sequence number is passed to
            // TryChangeClassifierTypeToSequentialNumber; true means such a token was found, and
            // the outcome of the Try call is not returned.
            if (potentialSequenceToken != null)
            {
                potentialSequenceToken.TryChangeClassifierTypeToSequentialNumber();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets tokens that belong to the same group (classifier types that are grouped and processed together)
        /// </summary>
        public static List<Token> GetGroup(
            this IReadOnlyList<Token> filenameTokenSequence,
            int startIndex,
            params ClassifierTypeID[] classifierTypeIDs)
        {
            var result = new List<Token>();
            // Collects a run from startIndex and stops at the first token whose type is not
            // listed; if the token at startIndex is not listed, or startIndex is at or past the
            // end, the list is empty.
            for (int i = startIndex; i < filenameTokenSequence.Count; ++i)
            {
                var token = filenameTokenSequence[i];
                if (!classifierTypeIDs.Contains(token.ClassifierType.Type))
                {
                    break;
                }

                result.Add(token);
            }

            return result;
        }

        /// <summary>
        /// Gets tokens that belong to the same group (classifier types that are grouped and processed together)
        /// </summary>
        public static List<Token> GetGroup(
            this IReadOnlyList<Token> filenameTokenSequence,
            int startIndex,
            IEnumerable<ClassifierTypeID> classifierTypeIDs)
        {
            var result = new List<Token>();
            for (int i = startIndex; i < filenameTokenSequence.Count; ++i)
            {
                var token = filenameTokenSequence[i];
                // Same as the params overload but takes any sequence of IDs; LINQ Contains on a
                // plain IEnumerable may enumerate it once per token.
                if (!classifierTypeIDs.Contains(token.ClassifierType.Type))
                {
                    break;
                }

                result.Add(token);
            }

            return result;
        }

        public static List<List<Token>> GetGroups(
            this IReadOnlyList<Token> filenameTokenSequence,
            params ClassifierTypeID[] classifierTypeIDs)
        {
            var groups = new List<List<Token>>();

            for (int i = 0; i < filenameTokenSequence.Count; ++i)
            {
                if (classifierTypeIDs.Contains(filenameTokenSequence[i].ClassifierType.Type))
                {
                    var group = GetGroup(filenameTokenSequence, i, classifierTypeIDs);
                    groups.Add(group);
                    // Skips past the run just collected, which holds at least one token because
                    // the token at i matched. Example with types [Unclassified, Version, Variant,
                    // Number, Version] and IDs Version and Variant: at i=1 the group is [Version,
                    // Variant], i becomes 2 and then 3, Number is skipped, and at i=4 a second
                    // group [Version] is added.
                    i += group.Count - 1;
                }
            }

            return groups;
        }
    }
}
