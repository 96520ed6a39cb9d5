/*
 * One element of a match pattern: a token name paired with its classifier, plus the existence and
 * comparison modes used during matching. The name and classifier change only through the methods
 * here. UpdateTokenName rebuilds the classifier from the new name, and the two Change methods swap
 * the classifier type. Integer helpers parse the token name for numeric comparisons.
 */
using System;

namespace Connecter.Components.FilenameAnalizer
{
    public class MatchPatternEntry
    {
        #region Public api

        public string TokenName { get; private set; }

        public ClassifierType ClassifierType { get; private set; }

        public ComparisonMode ComparisonMode { get; set; }

        public ExistenceMode ExistenceMode { get; set; }

        public MatchPatternEntry( Token token, ExistenceMode existenceMode, ComparisonMode comparisonMode )
            : this( token.Name, token.ClassifierType, existenceMode, comparisonMode )
        {
        }

        public MatchPatternEntry( string tokenName, ClassifierType classifierType, ExistenceMode existenceMode, ComparisonMode comparisonMode )
        {
            TokenName = tokenName;
            ClassifierType = classifierType;
            ExistenceMode = existenceMode;
            ComparisonMode = comparisonMode;
        }

        public bool MatchesToken( Token token )
        {
            // Requires the same classifier type and matching names. Unlike MatchPattern.IsMatch,
            // it does not use ComparisonMode.
            return ClassifierType.Type == token.ClassifierType.Type && StringMatcher.ExactMatchNoCase( TokenName, token.Name );
        }

        public void UpdateTokenName( string tokenName )
        {
            TokenName = tokenName;
            // CloneWith derives the classifier from the new name, so TokenName and ClassifierType
            // do not drift apart after a rename or merge.
            ClassifierType = ClassifierType.CloneWith( tokenName );
        }

        public void ChangeClassifierTypeToUnclassified()
        {
            ClassifierType = new UnclassifiedClassifier( TokenName );
        }

        /// <summary>
        /// Only Number entries are converted; any other type returns with no change.
        /// </summary>
        public void TryChangeClassifierTypeToSequentialNumber()
        {
            if( ClassifierType.Type != ClassifierTypeID.Number )
                return;

            ClassifierType = new SequentialNumberClassifier();
        }

        public int ParseToInteger()
        {
            return int.Parse( TokenName );
        }

        public bool TryParseToInteger( out int value )
        {
            // Null or empty names skip parsing entirely. On any failure, value is set to
            // int.MinValue.
            if( StringUtil.IsNotNullOrEmpty( TokenName ) )
            {
                if( int.TryParse( TokenName, out value ) )
                    return true;
            }
            value = int.MinValue;
            return false;
        }

        public bool HasSameIntegerNumberAs( MatchPatternEntry other )
        {
            int value1, value2;
            // Compares parsed values, not text, so "007" and "7" count as the same number. If
            // either name fails to parse, the result is false.
            return TryParseToInteger( out value1 ) && other.TryParseToInteger( out value2 ) && value1 == value2;
        }

        public MatchPatternEntry Clone()
        {
            // The clone gets the same ClassifierType instance, and only the entry object itself is
            // new.
            return new MatchPatternEntry( TokenName, ClassifierType, ExistenceMode, ComparisonMode );
        }

        public override string ToString()
        {
            return String.Format( "{0}, {1}, {2}, {3}", TokenName, ClassifierType, ExistenceMode, ComparisonMode );
        }

        #endregion
    }
}
