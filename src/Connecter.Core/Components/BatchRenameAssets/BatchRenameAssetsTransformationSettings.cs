
/*
 * Holds the option values for a batch rename of assets, grouped into replace, remove, insert,
 * numbering, case and clean-up settings. The type is a plain container of auto-properties with no
 * logic of its own. Its constructor calls InitializeSettings, so a new instance carries defaults
 * before any caller assigns a value. No property checks its value or how it relates to another, so
 * ranges for positions, counts and padding are left to whatever consumes the instance.
 */
namespace Connecter.Components.BatchRenameAssets
{
    /// <summary>
    /// Mutable settings object: every property has a public setter, so any holder of the instance
    /// can change a value after construction.
    /// </summary>
    public class BatchRenameAssetsTransformationSettings
    {
        #region Settings - Transformation - Replace

        public string ReplaceTransformationFindString
        {
            get;
            set;
        }

        public string ReplaceTransformationWithString
        {
            get;
            set;
        }

        public bool ReplaceTransformationIsRegex
        {
            get;
            set;
        }

        public bool ReplaceTransformationIsCaseSensitive
        {
            get;
            set;
        }

        #endregion

        #region Settings - Transformation - Remove

        public RemoveFromOptions RemoveTransformationFromOption
        {
            get;
            set;
        }

        /// <summary>
        /// Accepts any int, including negative numbers, because the auto-property stores the value
        /// unchecked.
        /// </summary>
        public int RemoveTransformationFromPosition
        {
            get;
            set;
        }

        public string RemoveTransformationAfterString
        {
            get;
            set;
        }

        public RemoveUntilOptions RemoveTransformationUntilOption
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 0 in InitializeSettings, and like the other int settings it is stored
        /// without range checks.
        /// </summary>
        public int RemoveTransformationCount
        {
            get;
            set;
        }

        public string RemoveTransformationBeforeString
        {
            get;
            set;
        }

        public bool RemoveTransformationIsTillTheEnd
        {
            get;
            set;
        }

        public Direction RemoveTransformationDirection
        {
            get;
            set;
        }

        public bool RemoveTransformationIsDeleteName
        {
            get;
            set;
        }

        #endregion

        #region Settings - Transformation - Insert

        public string InsertTransformationInsertString
        {
            get;
            set;
        }

        public InsertAtOptions InsertTransformationAtOption
        {
            get;
            set;
        }

        /// <summary>
        /// Stored unchecked, so a position past the end of a name is not rejected here.
        /// </summary>
        public int InsertTransformationAtPosition
        {
            get;
            set;
        }

        public string InsertTransformationBeforeString
        {
            get;
            set;
        }

        public Direction InsertTransformationDirection
        {
            get;
            set;
        }

        #endregion

        #region Settings - Transformation - Numbering

        public bool NumberingTransformationIsEnabled
        {
            get;
            set;
        }

        public int NumberingTransformationAtPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 2 in InitializeSettings; negative values are not rejected by this type.
        /// </summary>
        public int NumberingTransformationPaddingZeros
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 1 rather than 0 in InitializeSettings.
        /// </summary>
        public int NumberingTransformationStartFrom
        {
            get;
            set;
        }

        public Direction NumberingTransformationDirection
        {
            get;
            set;
        }

        #endregion

        #region Settings - Transformation - Case

        public CaseOptions CaseTransformationType
        {
            get;
            set;
        }

        #endregion

        #region Settings - Transformation - Clean Up

        public bool CleanUpTransformationIsFixSpaces
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsInsertSpace
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceDot
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceComma
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceUnderscore
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplacePlus
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceMinus
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceSymbols
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceSpaces
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceBrackets
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceASCIISpace
        {
            get;
            set;
        }

        public bool CleanUpTransformationIsReplaceStripped
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to an empty string in InitializeSettings.
        /// </summary>
        public string CleanUpTransformationReplaceString
        {
            get;
            set;
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Calling InitializeSettings here means string settings it touches start as empty strings
        /// rather than null, and enum settings start at the named defaults rather than at the
        /// enum's zero value.
        /// </summary>
        public BatchRenameAssetsTransformationSettings()
        {
            InitializeSettings();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Assigns the starting value for each group in turn; the assignments are independent, so
        /// their order does not change the result.
        /// </summary>
        private void InitializeSettings()
        {
            // Set ahead of the remove group it is named for, but because each assignment stands
            // alone this placement has no effect.
            RemoveTransformationIsDeleteName = false;

            // Replace starts with empty find and replacement strings, case sensitivity on and
            // regular-expression mode off.
            ReplaceTransformationFindString = string.Empty;
            ReplaceTransformationWithString = string.Empty;
            ReplaceTransformationIsRegex = false;
            ReplaceTransformationIsCaseSensitive = true;

            // Remove starts at position 0 with a count of 0 and left-to-right direction, with
            // till-the-end off.
            RemoveTransformationFromOption = RemoveFromOptions.Position;
            RemoveTransformationFromPosition = 0;
            RemoveTransformationAfterString = string.Empty;
            RemoveTransformationUntilOption = RemoveUntilOptions.Count;
            RemoveTransformationCount = 0;
            RemoveTransformationAfterString = string.Empty;
            RemoveTransformationIsTillTheEnd = false;
            RemoveTransformationDirection = Direction.LeftToRight;

            // Insert starts with an empty string at position 0 and left-to-right direction.
            InsertTransformationInsertString = string.Empty;
            InsertTransformationAtOption = InsertAtOptions.Position;
            InsertTransformationAtPosition = 0;
            InsertTransformationBeforeString = string.Empty;
            InsertTransformationDirection = Direction.LeftToRight;

            // Numbering starts disabled at position 0, with padding 2, a start value of 1 and
            // left-to-right direction.
            NumberingTransformationIsEnabled = false;
            NumberingTransformationAtPosition = 0;
            NumberingTransformationPaddingZeros = 2;
            NumberingTransformationStartFrom = 1;
            NumberingTransformationDirection = Direction.LeftToRight;

            // The case setting starts at CaseOptions.None.
            CaseTransformationType = CaseOptions.None;

            // Each clean-up flag from here through CleanUpTransformationIsReplaceStripped starts
            // false, and the replacement string starts empty.
            CleanUpTransformationIsFixSpaces = false;
            CleanUpTransformationIsInsertSpace = false;
            CleanUpTransformationIsReplaceDot = false;
            CleanUpTransformationIsReplaceComma = false;
            CleanUpTransformationIsReplaceUnderscore = false;
            CleanUpTransformationIsReplacePlus = false;
            CleanUpTransformationIsReplaceMinus = false;
            CleanUpTransformationIsReplaceSymbols = false;
            CleanUpTransformationIsReplaceSpaces = false;
            CleanUpTransformationIsReplaceBrackets = false;
            CleanUpTransformationIsReplaceASCIISpace = false;
            CleanUpTransformationIsReplaceStripped = false;
            CleanUpTransformationReplaceString = string.Empty;
        }
        #endregion

    }

}
