/*
 * Computes an edit script that turns one token sequence into another, made of Keep, Insert and
 * Remove steps. Rules objects choose the comparison mode per classifier type, either a fixed
 * Strict or Loose, or a per-type table with a fallback. GetTransformations matches tokens greedily
 * left to right. Afterwards, each step's AdjustedIndex is set from the previous step, so it tracks
 * positions in the list as it is being edited.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
    public class TokenSequenceTransformationRulesStrict : ITokenSequenceTransformationRules
    {
        #region Public api

        public ComparisonMode GetComparisonMode( ClassifierTypeID classifierTypeID )
        {
            return ComparisonMode.Strict;
        }

        #endregion
    }

    public class TokenSequenceTransformationRulesLoose : ITokenSequenceTransformationRules
    {
        #region Public api

        public ComparisonMode GetComparisonMode( ClassifierTypeID classifierTypeID )
        {
            return ComparisonMode.Loose;
        }

        #endregion
    }

    /// <summary>
    /// Per-type comparison modes, with ComparisonModeForTypesNotInDictionary used for any type that
    /// has not been added.
    /// </summary>
    public class TokenSequenceTransformationRules : ITokenSequenceTransformationRules
    {
        #region Private vars

        private readonly Dictionary<ClassifierTypeID, ComparisonMode> mClassifierTypeIDToComparisonModeDictionary = new Dictionary<ClassifierTypeID, ComparisonMode>();

        #endregion

        #region Public api

        public ComparisonMode ComparisonModeForTypesNotInDictionary { get; set; }

        /// <summary>
        /// Dictionary.Add throws if the type already has a mode, so call Remove first to replace
        /// one.
        /// </summary>
        public void Add( ClassifierTypeID classifierTypeID, ComparisonMode mode )
        {
            mClassifierTypeIDToComparisonModeDictionary.Add( classifierTypeID, mode );
        }

        public bool Remove( ClassifierTypeID classifierTypeID )
        {
            return mClassifierTypeIDToComparisonModeDictionary.Remove( classifierTypeID );
        }

        public ComparisonMode GetComparisonMode( ClassifierTypeID classifierTypeID )
        {
            ComparisonMode result;
            if( !mClassifierTypeIDToComparisonModeDictionary.TryGetValue( classifierTypeID, out result ) )
                result = ComparisonModeForTypesNotInDictionary;
            return result;
        }

        #endregion
    }

    public static class TokenSequenceDiffer
    {
        #region Public api

        /// <summary>
        /// Returns token sequence transformations from fromTokenSequence to toTokenSequence.
        /// </summary>
        /// <param name="fromTokenSequence">Starting point.</param>
        /// <param name="toTokenSequence">Desired result.</param>
        /// <param name="transformationRules">Specifies comparison modes so transformations with less differences will be returned when applicable.</param>
        public static TokenTransformationsSequence GetTransformations( IReadOnlyList<Token> fromTokenSequence, IReadOnlyList<Token> toTokenSequence, ITokenSequenceTransformationRules transformationRules )
        {
            var transformations = new TokenTransformationsSequence();
            // Target indices not yet emitted, in ascending order. Each is emitted once, as either
            // Keep or Insert.
            var insertQueue = new List<int>();
            for( int i = 0; i < toTokenSequence.Count; i++ )
            {
                insertQueue.Add( i );
            }

            // Searching only after the last matched target index keeps matches in order. A source
            // token that could only match an earlier target becomes a Remove.
            int nextTokenSearchIndex = 0;

            for( int fromTokenIndex = 0; fromTokenIndex < fromTokenSequence.Count; fromTokenIndex++ )
            {
                var fromToken = fromTokenSequence[fromTokenIndex];
                // The comparison mode is chosen by the source token's classifier type.
                int toTokenIndex = toTokenSequence.FindIndexOfMatchingToken( fromToken, nextTokenSearchIndex, transformationRules.GetComparisonMode( fromToken.ClassifierType.Type ) );
                if( toTokenIndex == -1 )
                {
                    var removeTransformation = TokenSequenceTransformation.Remove( fromTokenIndex, fromToken.Clone() );
                    transformations.Add( removeTransformation );
                    continue;
                }

                // The matched index is always in the queue, because the queue holds exactly the
                // target indices from nextTokenSearchIndex onward. Every queued target before it
                // is emitted as an Insert, then the match is emitted as a Keep.
                int removeCount = -1;
                for( int i = 0; i < insertQueue.Count; i++ )
                {
                    removeCount = i;
                    int insertTokenIndex = insertQueue[i];
                    if( insertTokenIndex == toTokenIndex )
                    {
                        var keepTransformation = TokenSequenceTransformation.Keep( insertTokenIndex, toTokenSequence[insertTokenIndex].Clone() );
                        transformations.Add( keepTransformation );
                        break;
                    }
                    else
                    {
                        var insertTransformation = TokenSequenceTransformation.Insert( insertTokenIndex, toTokenSequence[insertTokenIndex].Clone() );
                        transformations.Add( insertTransformation );
                    }
                }
                // Drops everything emitted above, up to and including the kept index.
                insertQueue.RemoveRange( 0, removeCount + 1 );

                nextTokenSearchIndex = toTokenIndex + 1;
            }

            // Target tokens after the last match, or all of them if nothing matched, are appended
            // as Inserts.
            foreach( var insertTokenIndex in insertQueue )
            {
                var insertTransformation = TokenSequenceTransformation.Insert( insertTokenIndex, toTokenSequence[insertTokenIndex].Clone() );
                transformations.Add( insertTransformation );
            }

            // Example: from [A, B, C] to [A, X, C] gives Keep A, Remove B, Insert X, Keep C. If
            // Keep A has AdjustedIndex k, the following steps get k+1, k+1 and k+2.
            for( int i = 0; i < transformations.Count; i++ )
            {
                var transformation = transformations[i];
                AdjustNextTransformationIndex( transformations, transformation, i );
            }

            return transformations;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets only the following step's AdjustedIndex. A Remove leaves the position unchanged for
        /// the next step, while Keep and Insert advance it by one.
        /// </summary>
        private static void AdjustNextTransformationIndex( TokenTransformationsSequence sequence, TokenSequenceTransformation currentTransformation, int currentTransformationIndex )
        {
            int nextTransformationIndex = currentTransformationIndex + 1;
            if( nextTransformationIndex >= sequence.Count )
                return;

            var nextTransformation = sequence[nextTransformationIndex];
            if( currentTransformation.Type == TokenSequenceTransformationType.RemoveToken )
            {
                nextTransformation.AdjustedIndex = currentTransformation.AdjustedIndex;
                return;
            }

            nextTransformation.AdjustedIndex = currentTransformation.AdjustedIndex + 1;
        }

        #endregion
    }
}
