/*
 * Wraps a BatchRenameAssetsTransformationSettings object as a set of bindable properties for the
 * replace, remove, insert, numbering, case and clean-up rename options. Each pass-through property
 * reads from and writes to the shared Settings instance. Its setter returns early when the value
 * is unchanged; otherwise it stores the value and calls OnPropertyChanged with the property's
 * name. The four CanUse* flags are the only state kept outside Settings. They are recomputed only
 * when RemoveTransformationIsDeleteName changes, so setting that flag is the one path that turns
 * the replace, remove, case and clean-up option groups on or off together.
 */
using Connecter.Components.BatchRenameAssets;

namespace Connecter.ViewModels.BatchRenameAssets
{
    /// <summary>
    /// View model for the transformation options of a batch rename, held under a
    /// BatchRenameAssetsViewModel. Every pass-through property dereferences Settings, so Settings
    /// must stay non-null for any getter or setter to work.
    /// </summary>
    internal class BatchRenameAssetsTransformationSettingsViewModel : BaseViewModel
    {
        // The ancestor that owns this view model
        private readonly BatchRenameAssetsViewModel mAncestor;

        /// <summary>
        /// Backing store for every pass-through property below; the constructor fills it with a new
        /// instance. The setter is public and raises no notification. Replacing the object
        /// therefore does not announce any pass-through property, and it does not recompute the
        /// CanUse* flags from the new object's RemoveTransformationIsDeleteName.
        /// </summary>
        public BatchRenameAssetsTransformationSettings Settings { get; set; }

        #region Replace transformation properties

        /// <summary>
        /// Text that the replace transformation looks for, kept in Settings rather than in a field
        /// here.
        /// </summary>
        public string ReplaceTransformationFindString
        {
            // Reads straight from Settings, so the value always reflects the current Settings
            // object, including one assigned from outside.
            get { return Settings.ReplaceTransformationFindString; }
            set
            {
                // String == compares by value and ordinal case. Setting "abc" over "abc" returns
                // here with no notification, while "ABC" over "abc" counts as a change and is
                // stored and announced.
                if (Settings.ReplaceTransformationFindString == value)
                {
                    return;
                }
                Settings.ReplaceTransformationFindString = value;
                // The literal must match the property name exactly, or a listener watching this
                // property by name will not see the change.
                OnPropertyChanged("ReplaceTransformationFindString");
            }
        }

        /// <summary>
        /// Replacement text paired with ReplaceTransformationFindString; it uses the same compare,
        /// store, notify sequence.
        /// </summary>
        public string ReplaceTransformationWithString
        {
            get { return Settings.ReplaceTransformationWithString; }
            set
            {
                if (Settings.ReplaceTransformationWithString == value)
                {
                    return;
                }
                Settings.ReplaceTransformationWithString = value;
                OnPropertyChanged("ReplaceTransformationWithString");
            }
        }

        /// <summary>
        /// Stores whether the find text is to be read as a regular expression. Only the flag is
        /// kept here; the pattern is not parsed or validated in this class.
        /// </summary>
        public bool ReplaceTransformationIsRegex
        {
            get { return Settings.ReplaceTransformationIsRegex; }
            set
            {
                if (Settings.ReplaceTransformationIsRegex == value)
                {
                    return;
                }
                Settings.ReplaceTransformationIsRegex = value;
                OnPropertyChanged("ReplaceTransformationIsRegex");
            }
        }

        /// <summary>
        /// Case-sensitivity flag for the replace transformation, written through to Settings like
        /// the others.
        /// </summary>
        public bool ReplaceTransformationIsCaseSensitive
        {
            get { return Settings.ReplaceTransformationIsCaseSensitive; }
            set
            {
                if (Settings.ReplaceTransformationIsCaseSensitive == value)
                {
                    return;
                }
                Settings.ReplaceTransformationIsCaseSensitive = value;
                OnPropertyChanged("ReplaceTransformationIsCaseSensitive");
            }
        }

        /// <summary>
        /// Enables the replace option group. Its private setter means only
        /// OnRemoveTransformationIsDeleteNameChanged in this class can change it.
        /// </summary>
        public bool CanUseReplaceTransformation
        {
            get { return mCanUseReplaceTransformation; }
            private set
            {
                // The early return stops repeated assignments of the same value from sending
                // duplicate notifications, for example when delete-name is switched off while the
                // flag is already true.
                if (mCanUseReplaceTransformation == value)
                {
                    return;
                }
                mCanUseReplaceTransformation = value;
                OnPropertyChanged("CanUseReplaceTransformation");
            }
        }
        /// <summary>
        /// Starts true no matter what Settings holds, so the replace options begin enabled until
        /// RemoveTransformationIsDeleteName is set through its property.
        /// </summary>
        private bool mCanUseReplaceTransformation = true;

        #endregion

        #region Remove transformation properties

        /// <summary>
        /// Enum value chosen for where removal starts; == compares the underlying enum values.
        /// </summary>
        public RemoveFromOptions RemoveTransformationFromOption
        {
            get { return Settings.RemoveTransformationFromOption; }
            set
            {
                if (Settings.RemoveTransformationFromOption == value)
                {
                    return;
                }
                Settings.RemoveTransformationFromOption = value;
                OnPropertyChanged("RemoveTransformationFromOption");
            }
        }

        /// <summary>
        /// Nothing checks the range here: zero, negative or very large positions are stored in
        /// Settings unchanged.
        /// </summary>
        public int RemoveTransformationFromPosition
        {
            get { return Settings.RemoveTransformationFromPosition; }
            set
            {
                if (Settings.RemoveTransformationFromPosition == value)
                {
                    return;
                }
                Settings.RemoveTransformationFromPosition = value;
                OnPropertyChanged("RemoveTransformationFromPosition");
            }
        }

        /// <summary>
        /// Text used together with RemoveTransformationFromOption; an empty or null value is stored
        /// as given.
        /// </summary>
        public string RemoveTransformationAfterString
        {
            get { return Settings.RemoveTransformationAfterString; }
            set
            {
                if (Settings.RemoveTransformationAfterString == value)
                {
                    return;
                }
                Settings.RemoveTransformationAfterString = value;
                OnPropertyChanged("RemoveTransformationAfterString");
            }
        }

        /// <summary>
        /// Enum value chosen for where removal stops, paired with RemoveTransformationCount,
        /// RemoveTransformationBeforeString and RemoveTransformationIsTillTheEnd below.
        /// </summary>
        public RemoveUntilOptions RemoveTransformationUntilOption
        {
            get { return Settings.RemoveTransformationUntilOption; }
            set
            {
                if (Settings.RemoveTransformationUntilOption == value)
                {
                    return;
                }
                Settings.RemoveTransformationUntilOption = value;
                OnPropertyChanged("RemoveTransformationUntilOption");
            }
        }

        /// <summary>
        /// Count of characters for the remove transformation. As with the positions, it is not
        /// clamped or checked for being negative.
        /// </summary>
        public int RemoveTransformationCount
        {
            get { return Settings.RemoveTransformationCount; }
            set
            {
                if (Settings.RemoveTransformationCount == value)
                {
                    return;
                }
                Settings.RemoveTransformationCount = value;
                OnPropertyChanged("RemoveTransformationCount");
            }
        }

        /// <summary>
        /// Text used together with RemoveTransformationUntilOption, stored as given.
        /// </summary>
        public string RemoveTransformationBeforeString
        {
            get { return Settings.RemoveTransformationBeforeString; }
            set
            {
                if (Settings.RemoveTransformationBeforeString == value)
                {
                    return;
                }
                Settings.RemoveTransformationBeforeString = value;
                OnPropertyChanged("RemoveTransformationBeforeString");
            }
        }

        /// <summary>
        /// Flag stored in Settings. In this class it changes no other property and is not checked
        /// against the until option.
        /// </summary>
        public bool RemoveTransformationIsTillTheEnd
        {
            get { return Settings.RemoveTransformationIsTillTheEnd; }
            set
            {
                if (Settings.RemoveTransformationIsTillTheEnd == value)
                {
                    return;
                }
                Settings.RemoveTransformationIsTillTheEnd = value;
                OnPropertyChanged("RemoveTransformationIsTillTheEnd");
            }
        }

        /// <summary>
        /// Shared Direction enum, also used by the insert and numbering directions, but each of the
        /// three is stored separately in Settings.
        /// </summary>
        public Direction RemoveTransformationDirection
        {
            get { return Settings.RemoveTransformationDirection; }
            set
            {
                if (Settings.RemoveTransformationDirection == value)
                {
                    return;
                }
                Settings.RemoveTransformationDirection = value;
                OnPropertyChanged("RemoveTransformationDirection");
            }
        }

        /// <summary>
        /// The only setter with a side effect. A real change also updates the four CanUse* flags
        /// that enable or disable the other option groups.
        /// </summary>
        public bool RemoveTransformationIsDeleteName
        {
            get { return Settings.RemoveTransformationIsDeleteName; }
            set
            {
                if (Settings.RemoveTransformationIsDeleteName == value)
                {
                    return;
                }
                // The value must be written to Settings before the handler runs, because the
                // handler reads RemoveTransformationIsDeleteName back through the getter.
                Settings.RemoveTransformationIsDeleteName = value;
                OnPropertyChanged("RemoveTransformationIsDeleteName");
                // Runs after this property's own notification, so a listener sees the delete-name
                // change first and then up to four CanUse* changes.
                OnRemoveTransformationIsDeleteNameChanged();
            }
        }

        /// <summary>
        /// Enables the remove options. It is cleared along with the other flags when delete-name is
        /// on, even though delete-name is itself one of the remove settings.
        /// </summary>
        public bool CanUseRemoveTransformation
        {
            get { return mCanUseRemoveTransformation; }
            private set
            {
                if (mCanUseRemoveTransformation == value)
                {
                    return;
                }
                mCanUseRemoveTransformation = value;
                OnPropertyChanged("CanUseRemoveTransformation");
            }
        }
        /// <summary>
        /// Like the other CanUse* backing fields, it starts true and is written only through the
        /// private setter.
        /// </summary>
        private bool mCanUseRemoveTransformation = true;

        #endregion

        #region Insert transformation properties

        /// <summary>
        /// Text for the insert transformation. The insert options have no CanUse* flag in this
        /// class, so they stay available when delete-name is on.
        /// </summary>
        public string InsertTransformationInsertString
        {
            get { return Settings.InsertTransformationInsertString; }
            set
            {
                if (Settings.InsertTransformationInsertString == value)
                {
                    return;
                }
                Settings.InsertTransformationInsertString = value;
                OnPropertyChanged("InsertTransformationInsertString");
            }
        }

        /// <summary>
        /// Enum value chosen for where the insert happens; InsertTransformationAtPosition and
        /// InsertTransformationBeforeString below supply its positional and text inputs.
        /// </summary>
        public InsertAtOptions InsertTransformationAtOption
        {
            get { return Settings.InsertTransformationAtOption; }
            set
            {
                if (Settings.InsertTransformationAtOption == value)
                {
                    return;
                }
                Settings.InsertTransformationAtOption = value;
                OnPropertyChanged("InsertTransformationAtOption");
            }
        }

        /// <summary>
        /// Position value for the insert transformation, stored with no range check.
        /// </summary>
        public int InsertTransformationAtPosition
        {
            get { return Settings.InsertTransformationAtPosition; }
            set
            {
                if (Settings.InsertTransformationAtPosition == value)
                {
                    return;
                }
                Settings.InsertTransformationAtPosition = value;
                OnPropertyChanged("InsertTransformationAtPosition");
            }
        }

        /// <summary>
        /// Text used together with InsertTransformationAtOption, stored as given.
        /// </summary>
        public string InsertTransformationBeforeString
        {
            get { return Settings.InsertTransformationBeforeString; }
            set
            {
                if (Settings.InsertTransformationBeforeString == value)
                {
                    return;
                }
                Settings.InsertTransformationBeforeString = value;
                OnPropertyChanged("InsertTransformationBeforeString");
            }
        }

        /// <summary>
        /// Direction for the insert transformation, independent of the remove and numbering
        /// directions.
        /// </summary>
        public Direction InsertTransformationDirection
        {
            get { return Settings.InsertTransformationDirection; }
            set
            {
                if (Settings.InsertTransformationDirection == value)
                {
                    return;
                }
                Settings.InsertTransformationDirection = value;
                OnPropertyChanged("InsertTransformationDirection");
            }
        }

        #endregion

        #region Numbering transformation properties

        /// <summary>
        /// Turns numbering on or off. Numbering has no CanUse* flag, so delete-name does not
        /// disable it here.
        /// </summary>
        public bool NumberingTransformationIsEnabled
        {
            get { return Settings.NumberingTransformationIsEnabled; }
            set
            {
                if (Settings.NumberingTransformationIsEnabled == value)
                {
                    return;
                }
                Settings.NumberingTransformationIsEnabled = value;
                OnPropertyChanged("NumberingTransformationIsEnabled");
            }
        }

        /// <summary>
        /// Position for the numbering transformation; no range check is applied.
        /// </summary>
        public int NumberingTransformationAtPosition
        {
            get { return Settings.NumberingTransformationAtPosition; }
            set
            {
                if (Settings.NumberingTransformationAtPosition == value)
                {
                    return;
                }
                Settings.NumberingTransformationAtPosition = value;
                OnPropertyChanged("NumberingTransformationAtPosition");
            }
        }

        /// <summary>
        /// Integer stored without validation, so zero or negative values reach Settings unchanged.
        /// </summary>
        public int NumberingTransformationPaddingZeros
        {
            get { return Settings.NumberingTransformationPaddingZeros; }
            set
            {
                if (Settings.NumberingTransformationPaddingZeros == value)
                {
                    return;
                }
                Settings.NumberingTransformationPaddingZeros = value;
                OnPropertyChanged("NumberingTransformationPaddingZeros");
            }
        }

        /// <summary>
        /// Starting number for the numbering transformation, stored as given, including negative
        /// values.
        /// </summary>
        public int NumberingTransformationStartFrom
        {
            get { return Settings.NumberingTransformationStartFrom; }
            set
            {
                if (Settings.NumberingTransformationStartFrom == value)
                {
                    return;
                }
                Settings.NumberingTransformationStartFrom = value;
                OnPropertyChanged("NumberingTransformationStartFrom");
            }
        }

        /// <summary>
        /// Direction for the numbering transformation, stored separately from the other two
        /// directions.
        /// </summary>
        public Direction NumberingTransformationDirection
        {
            get { return Settings.NumberingTransformationDirection; }
            set
            {
                if (Settings.NumberingTransformationDirection == value)
                {
                    return;
                }
                Settings.NumberingTransformationDirection = value;
                OnPropertyChanged("NumberingTransformationDirection");
            }
        }

        #endregion

        #region Case transformation properties

        /// <summary>
        /// Enum value for the case transformation, stored in Settings.
        /// </summary>
        public CaseOptions CaseTransformationType
        {
            get { return Settings.CaseTransformationType; }
            set
            {
                if (Settings.CaseTransformationType == value)
                {
                    return;
                }
                Settings.CaseTransformationType = value;
                OnPropertyChanged("CaseTransformationType");
            }
        }

        /// <summary>
        /// Enables the case option group and is cleared when delete-name is on.
        /// </summary>
        public bool CanUseCaseTransformation
        {
            get { return mCanUseCaseTransformation; }
            private set
            {
                if (mCanUseCaseTransformation == value)
                {
                    return;
                }
                mCanUseCaseTransformation = value;
                OnPropertyChanged("CanUseCaseTransformation");
            }
        }
        /// <summary>
        /// Starts true, so the case options are enabled after construction.
        /// </summary>
        private bool mCanUseCaseTransformation = true;

        #endregion

        #region Clean up transformation properties

        /// <summary>
        /// First of the clean-up flags. Each one is an independent boolean in Settings with the
        /// same compare, store, notify setter, and no flag here affects another.
        /// </summary>
        public bool CleanUpTransformationIsFixSpaces
        {
            get { return Settings.CleanUpTransformationIsFixSpaces; }
            set
            {
                if (Settings.CleanUpTransformationIsFixSpaces == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsFixSpaces = value;
                OnPropertyChanged("CleanUpTransformationIsFixSpaces");
            }
        }

        public bool CleanUpTransformationIsInsertSpace
        {
            get { return Settings.CleanUpTransformationIsInsertSpace; }
            set
            {
                if (Settings.CleanUpTransformationIsInsertSpace == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsInsertSpace = value;
                OnPropertyChanged("CleanUpTransformationIsInsertSpace");
            }
        }

        public bool CleanUpTransformationIsReplaceDot
        {
            get { return Settings.CleanUpTransformationIsReplaceDot; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceDot == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceDot = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceDot");
            }
        }

        public bool CleanUpTransformationIsReplaceComma
        {
            get { return Settings.CleanUpTransformationIsReplaceComma; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceComma == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceComma = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceComma");
            }
        }

        public bool CleanUpTransformationIsReplaceUnderscore
        {
            get { return Settings.CleanUpTransformationIsReplaceUnderscore; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceUnderscore == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceUnderscore = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceUnderscore");
            }
        }

        public bool CleanUpTransformationIsReplacePlus
        {
            get { return Settings.CleanUpTransformationIsReplacePlus; }
            set
            {
                if (Settings.CleanUpTransformationIsReplacePlus == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplacePlus = value;
                OnPropertyChanged("CleanUpTransformationIsReplacePlus");
            }
        }

        public bool CleanUpTransformationIsReplaceMinus
        {
            get { return Settings.CleanUpTransformationIsReplaceMinus; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceMinus == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceMinus = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceMinus");
            }
        }

        public bool CleanUpTransformationIsReplaceSymbols
        {
            get { return Settings.CleanUpTransformationIsReplaceSymbols; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceSymbols == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceSymbols = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceSymbols");
            }
        }

        /// <summary>
        /// One more independent clean-up flag; setting it does not change
        /// CleanUpTransformationReplaceString or any other flag.
        /// </summary>
        public bool CleanUpTransformationIsReplaceSpaces
        {
            get { return Settings.CleanUpTransformationIsReplaceSpaces; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceSpaces == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceSpaces = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceSpaces");
            }
        }

        public bool CleanUpTransformationIsReplaceBrackets
        {
            get { return Settings.CleanUpTransformationIsReplaceBrackets; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceBrackets == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceBrackets = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceBrackets");
            }
        }

        public bool CleanUpTransformationIsReplaceASCIISpace
        {
            get { return Settings.CleanUpTransformationIsReplaceASCIISpace; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceASCIISpace == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceASCIISpace = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceASCIISpace");
            }
        }

        public bool CleanUpTransformationIsReplaceStripped
        {
            get { return Settings.CleanUpTransformationIsReplaceStripped; }
            set
            {
                if (Settings.CleanUpTransformationIsReplaceStripped == value)
                {
                    return;
                }
                Settings.CleanUpTransformationIsReplaceStripped = value;
                OnPropertyChanged("CleanUpTransformationIsReplaceStripped");
            }
        }

        /// <summary>
        /// Text for the clean-up transformation, stored as given, including null or empty values.
        /// </summary>
        public string CleanUpTransformationReplaceString
        {
            get { return Settings.CleanUpTransformationReplaceString; }
            set
            {
                if (Settings.CleanUpTransformationReplaceString == value)
                {
                    return;
                }
                Settings.CleanUpTransformationReplaceString = value;
                OnPropertyChanged("CleanUpTransformationReplaceString");
            }
        }

        /// <summary>
        /// A single flag covers the whole clean-up group, unlike the per-option flags above it.
        /// </summary>
        public bool CanUseCleanUpTransformations
        {
            get { return mCanUseCleanUpTransformations; }
            private set
            {
                if (mCanUseCleanUpTransformations == value)
                {
                    return;
                }
                mCanUseCleanUpTransformations = value;
                OnPropertyChanged("CanUseCleanUpTransformations");
            }
        }
        /// <summary>
        /// Starts true, so the clean-up options are enabled after construction.
        /// </summary>
        private bool mCanUseCleanUpTransformations = true;

        #endregion


        /// <summary>
        /// No null check on ancestor. A fresh Settings is created here, so getters work as soon as
        /// construction finishes. Because the CanUse* fields start true, the flags assume
        /// delete-name is off until the property is set.
        /// </summary>
        public BatchRenameAssetsTransformationSettingsViewModel(BatchRenameAssetsViewModel ancestor)
        {
            // The only assignment to the readonly ancestor field.
            mAncestor = ancestor;
            Settings = new BatchRenameAssetsTransformationSettings();
        }

        /// <summary>
        /// Called when the RemoveTransformationIsDeleteName has changed.
        /// </summary>
        private void OnRemoveTransformationIsDeleteNameChanged()
        {
            // Reads the value just stored. True clears all four flags, and each flag that actually
            // changes sends one notification. For example, turning delete-name on from a fresh
            // instance sends four, and turning it back off sends four more.
            if (RemoveTransformationIsDeleteName)
            {
                CanUseReplaceTransformation = false;
                CanUseRemoveTransformation = false;
                CanUseCaseTransformation = false;
                CanUseCleanUpTransformations = false;
            }
            else
            {
                // Restores all four groups at once. A group is not re-enabled based on any other
                // setting, so turning delete-name off always makes replace, remove, case and
                // clean-up usable again.
                CanUseReplaceTransformation = true;
                CanUseRemoveTransformation = true;
                CanUseCaseTransformation = true;
                CanUseCleanUpTransformations = true;
            }
        }
    }
}
