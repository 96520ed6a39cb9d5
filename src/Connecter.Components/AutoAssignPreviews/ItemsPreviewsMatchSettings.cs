/*
 * Holds the settings for automatically assigning image files as previews to items, loading each
 * setting lazily from a plugin settings store and writing it back on every change. Each setting is
 * a pair of properties. A private ...Internal property caches the value in a nullable or
 * null-checked field, reads the stored value or a default on first use, and persists on set. A
 * public property skips unchanged values and raises PropertyChanged after the write. Enums are
 * stored as their member names, format lists as separator-joined strings, and patterns through
 * MatchPatternSerializer. The constructor sets up the store and the supported format lists that
 * the format defaults copy.
 */
namespace Connecter.Components.AutoAssignPreviews {
    using Connecter.Extensibility;
    using Connecter.Model;
    using sybelio.IO;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// MEF creates one shared instance per container and hands it out for
    /// IItemPreviewsMatchSettings, so every importer sees the same cached values and the same
    /// change notifications.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemPreviewsMatchSettings))]
    internal class ItemsPreviewsMatchSettings : IItemPreviewsMatchSettings, INotifyPropertyChanged {
        /// <summary>
        /// Numeric keys under which each setting is kept in the store. A stored value is found only
        /// by its number, so changing a number detaches a setting from what was saved before, and
        /// two settings sharing a number would overwrite each other.
        /// </summary>
        private static class MatchSettingsKeys {
            public static readonly ushort IncludeSubrepositories = 0;
            public static readonly ushort RepositoryMode = 1;
            public static readonly ushort DirectoryMode = 2;
            public static readonly ushort ImagesFileFormats = 3;
            public static readonly ushort ItemsFileFormats = 4;
            public static readonly ushort ExistingPreviewsMode = 5;
            public static readonly ushort AddNewPreviewsAsLast = 6;
            public static readonly ushort AutoHideImageFilesAfterAutoAssignedAsPreviews = 7;
            public static readonly ushort IncludeLatestVersionItemsOnly = 8;
            public static readonly ushort IncludeLatestVersionImagesOnly = 9;
            public static readonly ushort FoldersMatchPattern = 10;
            public static readonly ushort FoldersExcludePattern = 11;
            public static readonly ushort ItemsMatchPattern = 12;
            public static readonly ushort ItemsExcludePattern = 13;
            public static readonly ushort ImageFilesMatchPattern = 14;
            public static readonly ushort ImageFilesExcludePattern = 15;
        }

        /// <summary>
        /// Every Internal getter and setter reads and writes through this provider.
        /// </summary>
        private readonly IPluginSettingsProvider mSettingsProvider;
        /// <summary>
        /// A nullable without a value, or a null reference, in these fields means the setting has
        /// not been loaded yet. The matching Internal getter fills the field on first read, and
        /// setters overwrite it, so later reads come from the field instead of the store.
        /// </summary>
        private bool? mIncludeSubrepositories;
        private AutoAssignPreviewsRepositoryMode? mRepositoryMode;
        private ItemPreviewMatchDirectoryMode? mDirectoryMode;
        private IEnumerable<string> mImagesFileFormats;
        private IEnumerable<string> mItemsFileFormats;
        private IFoldersMatchPattern mFoldersMatchPattern;
        private IFoldersMatchPattern mFoldersExcludePattern;
        private IItemsMatchPattern mItemsMatchPattern;
        private IItemsMatchPattern mItemsExcludePattern;
        private IImagesMatchPattern mImageFilesMatchPattern;
        private IImagesMatchPattern mImageFilesExcludePattern;
        private ExistingPreviewsMode? mExistingPreviewsMode;
        private bool? mAddNewPreviewsAsLast;
        private bool? mAutoHideImagesFilesAfterAutoAssignedAsPreviews;
        private bool? mIncludeLatestVersionItemsOnly;
        private bool? mIncludeLatestVersionImagesOnly;

        private bool IncludeSubrepositoriesInternal {
            get {
                if (!mIncludeSubrepositories.HasValue) {
                    // false is passed as the fallback value, so a missing key reads as not
                    // including subrepositories.
                    mIncludeSubrepositories = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeSubrepositories, false);
                }
                return mIncludeSubrepositories.Value;
            }
            // The cache is updated before the store write, so the getter returns the new value at
            // once. The store is written on every call with no check for change; the public
            // property is what filters out unchanged values.
            set {
                mIncludeSubrepositories = value;
                mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeSubrepositories, value);
            }
        }

        public bool IncludeSubrepositories {
            get { return IncludeSubrepositoriesInternal; }
            set {
                // Reading the Internal property here loads the stored value first, so the
                // comparison is against what is persisted even before the first read. An equal
                // value neither writes nor raises PropertyChanged. The same compare, write, notify
                // order is used by every public setter below.
                if (IncludeSubrepositoriesInternal == value) {
                    return;
                }
                IncludeSubrepositoriesInternal = value;
                OnPropertyChanged("IncludeSubrepositories");
            }
        }

        private AutoAssignPreviewsRepositoryMode RepositoryModeInternal {
            get {
                if (!mRepositoryMode.HasValue) {
                    var repoMode = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.RepositoryMode);
                    if (!String.IsNullOrEmpty(repoMode)) {
                        // The stored text is the enum member name written by the setter's
                        // ToString. A name that matches no member makes Enum.Parse throw, and
                        // because the cache stays unset, the next read tries the parse again.
                        mRepositoryMode = (AutoAssignPreviewsRepositoryMode)Enum.Parse(typeof(AutoAssignPreviewsRepositoryMode), repoMode);
                    }
                    else {
                        // With nothing stored, the selected folder (the older DefaultRepository) is used.
                        mRepositoryMode = AutoAssignPreviewsRepositoryMode.SelectedFolder;
                    }
                }
                return mRepositoryMode.Value;
            }
            set {
                mRepositoryMode = value;
                // ToString on the just-assigned nullable gives the member name, for example
                // "SelectedFolder", which the getter parses back.
                mSettingsProvider.SetStringValue(MatchSettingsKeys.RepositoryMode, mRepositoryMode.ToString());
            }
        }

        public AutoAssignPreviewsRepositoryMode RepositoryMode {
            get { return RepositoryModeInternal; }
            set {
                if (RepositoryModeInternal == value) {
                    return;
                }
                RepositoryModeInternal = value;
                OnPropertyChanged("RepositoryMode");
            }
        }

        private ItemPreviewMatchDirectoryMode DirectoryModeInternal {
            get {
                if (!mDirectoryMode.HasValue) {
                    var directoryMode = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.DirectoryMode);
                    if (!String.IsNullOrEmpty(directoryMode)) {
                        mDirectoryMode = (ItemPreviewMatchDirectoryMode)Enum.Parse(typeof(ItemPreviewMatchDirectoryMode), directoryMode);
                        // A stored None is read back as SameDirectory (the older AnyDirectory), so None never comes out of a
                        // fresh load. The setter can still store and cache None for the current
                        // session.
                        if (mDirectoryMode == ItemPreviewMatchDirectoryMode.None) {
                            mDirectoryMode = ItemPreviewMatchDirectoryMode.SameDirectory;
                        }
                    }
                    else {
                        // Missing or empty text gives SameDirectory, the same value a stored None
                        // is mapped to.
                        mDirectoryMode = ItemPreviewMatchDirectoryMode.SameDirectory;
                    }

                }
                return mDirectoryMode.Value;
            }
            set {
                mDirectoryMode = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.DirectoryMode, mDirectoryMode.ToString());
            }
        }

        public ItemPreviewMatchDirectoryMode DirectoryMode {
            get { return DirectoryModeInternal; }
            set {
                if (DirectoryModeInternal == value) {
                    return;
                }
                DirectoryModeInternal = value;
                OnPropertyChanged("DirectoryMode");
            }
        }

        /// <summary>
        /// Item extensions taken from the model and material item types, fixed once in the
        /// constructor. ItemsFileFormats falls back to a copy of this list.
        /// </summary>
        public IEnumerable<string> SupportedFileFormats { get; private set; }

        /// <summary>
        /// Image extensions taken from the image item type. ImagesFileFormats falls back to a copy
        /// of this list.
        /// </summary>
        public IEnumerable<string> SupportedImageFileFormats { get; private set; }

        private IEnumerable<string> ImagesFileFormatsInternal {
            get {
                if (mImagesFileFormats == null) {
                    // Exists is checked, not emptiness. A missing key gives every supported image
                    // format, while a stored empty string (written when an empty list was saved)
                    // gives an empty array, so deselecting all formats is kept across loads.
                    if (!mSettingsProvider.Exists(MatchSettingsKeys.ImagesFileFormats)) {
                        // ToArray makes a new array, so the cache never shares an instance with
                        // SupportedImageFileFormats.
                        mImagesFileFormats = SupportedImageFileFormats.ToArray();
                    }
                    else {
                        // For example, the stored text "jpg;png;" splits into ["jpg", "png"]; the
                        // trailing separator left by MakeString produces no empty entry.
                        mImagesFileFormats = ReadStrings(mSettingsProvider.GetStringValue(MatchSettingsKeys.ImagesFileFormats), ';');
                    }
                }
                return mImagesFileFormats;
            }
            set {
                mImagesFileFormats = value;
                // The sequence is cached by reference and serialized now. If a caller later
                // changes a list it passed in, the cache sees that change but the store keeps the
                // text written here.
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ImagesFileFormats, MakeString(mImagesFileFormats, ';'));
            }
        }

        public IEnumerable<string> ImagesFileFormats {
            get { return ImagesFileFormatsInternal; }
            set {
                // This is reference equality, so a different sequence holding the same formats
                // still counts as a change: it is written and raises PropertyChanged.
                if (ImagesFileFormatsInternal == value) {
                    return;
                }
                ImagesFileFormatsInternal = value;
                OnPropertyChanged("ImagesFileFormats");
            }
        }

        private IEnumerable<string> ItemsFileFormatsInternal {
            get {
                if (mItemsFileFormats == null) {
                    // Same rule as for image formats: a missing key gives all model and material
                    // extensions, and stored empty text gives none.
                    if (!mSettingsProvider.Exists(MatchSettingsKeys.ItemsFileFormats)) {
                        mItemsFileFormats = SupportedFileFormats.ToArray();
                    }
                    else {
                        mItemsFileFormats = ReadStrings(mSettingsProvider.GetStringValue(MatchSettingsKeys.ItemsFileFormats), ';');
                    }
                }
                return mItemsFileFormats;
            }
            set {
                mItemsFileFormats = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsFileFormats, MakeString(mItemsFileFormats, ';'));
            }
        }

        public IEnumerable<string> ItemsFileFormats {
            get { return ItemsFileFormatsInternal; }
            set {
                if (ItemsFileFormatsInternal == value) {
                    return;
                }
                ItemsFileFormatsInternal = value;
                OnPropertyChanged("ItemsFileFormats");
            }
        }

        private IFoldersMatchPattern FoldersMatchPatternInternal {
            get {
                if (mFoldersMatchPattern == null) {
                    // The defaultIfEmpty argument is left at true, so a missing or empty entry
                    // yields a DefaultMatchPattern and the return value can be ignored.
                    GetPatternFromSetting(MatchSettingsKeys.FoldersMatchPattern, out mFoldersMatchPattern);
                }
                return mFoldersMatchPattern;
            }
            set {
                mFoldersMatchPattern = value;
                // ConvertToString produces the text that GetPatternFromSetting later turns back
                // into a pattern through MatchPatternSerializer.CreateFromString.
                mSettingsProvider.SetStringValue(MatchSettingsKeys.FoldersMatchPattern, MatchPatternSerializer.ConvertToString(mFoldersMatchPattern));
            }
        }

        public IFoldersMatchPattern FoldersMatchPattern {
            get { return FoldersMatchPatternInternal; }
            set {
                // The Internal getter loads or defaults the pattern before Equals is called, so
                // the comparison is not made against an unloaded field. What counts as equal is
                // decided by the pattern's own Equals.
                if (FoldersMatchPatternInternal.Equals(value)) {
                    return;
                }
                FoldersMatchPatternInternal = value;
                OnPropertyChanged("FoldersMatchPattern");
            }
        }

        private IFoldersMatchPattern FoldersExcludePatternInternal {
            get {
                if (mFoldersExcludePattern == null) {
                    // Exclude patterns pass false, so an empty entry returns false instead of
                    // producing a DefaultMatchPattern, and this getter falls back to
                    // DefaultExcludePattern.
                    if (!GetPatternFromSetting(MatchSettingsKeys.FoldersExcludePattern, out mFoldersExcludePattern, false)) {
                        mFoldersExcludePattern = new DefaultExcludePattern();
                    }
                }
                return mFoldersExcludePattern;
            }
            set {
                mFoldersExcludePattern = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.FoldersExcludePattern, MatchPatternSerializer.ConvertToString(mFoldersExcludePattern));
            }
        }

        public IFoldersMatchPattern FoldersExcludePattern {
            get { return FoldersExcludePatternInternal; }
            set {
                if (FoldersExcludePatternInternal.Equals(value)) {
                    return;
                }
                FoldersExcludePatternInternal = value;
                OnPropertyChanged("FoldersExcludePattern");
            }
        }

        private IItemsMatchPattern ItemsMatchPatternInternal {
            get {
                if (mItemsMatchPattern == null) {
                    GetPatternFromSetting(MatchSettingsKeys.ItemsMatchPattern, out mItemsMatchPattern);
                }
                return mItemsMatchPattern;
            }
            set {
                mItemsMatchPattern = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsMatchPattern, MatchPatternSerializer.ConvertToString(mItemsMatchPattern));
            }
        }

        public IItemsMatchPattern ItemsMatchPattern {
            get { return ItemsMatchPatternInternal; }
            set {
                // This setter checks the loaded value for null before calling Equals on the field,
                // which the getter call has just filled.
                if (ItemsMatchPatternInternal != null && mItemsMatchPattern.Equals(value)) {
                    return;
                }
                ItemsMatchPatternInternal = value;
                OnPropertyChanged("ItemsMatchPattern");
            }
        }

        private IItemsMatchPattern ItemsExcludePatternInternal {
            get {
                if (mItemsExcludePattern == null) {
                    if (!GetPatternFromSetting(MatchSettingsKeys.ItemsExcludePattern, out mItemsExcludePattern, false)) {
                        mItemsExcludePattern = new DefaultExcludePattern();
                    }
                }
                return mItemsExcludePattern;
            }
            set {
                mItemsExcludePattern = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsExcludePattern, MatchPatternSerializer.ConvertToString(mItemsExcludePattern));
            }
        }

        public IItemsMatchPattern ItemsExcludePattern {
            get { return ItemsExcludePatternInternal; }
            set {
                if (ItemsExcludePatternInternal.Equals(value)) {
                    return;
                }
                ItemsExcludePatternInternal = value;
                OnPropertyChanged("ItemsExcludePattern");
            }
        }

        private IImagesMatchPattern ImageFilesMatchPatternInternal {
            get {
                if (mImageFilesMatchPattern == null) {
                    // The image match pattern falls back to DefaultImageFilesMatchPattern, not to
                    // the DefaultMatchPattern that folder and item match patterns receive.
                    if (!GetPatternFromSetting(MatchSettingsKeys.ImageFilesMatchPattern, out mImageFilesMatchPattern, false)) {
                        mImageFilesMatchPattern = new DefaultImageFilesMatchPattern();
                    }
                }
                return mImageFilesMatchPattern;
            }
            set {
                mImageFilesMatchPattern = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ImageFilesMatchPattern, MatchPatternSerializer.ConvertToString(mImageFilesMatchPattern));
            }
        }

        public IImagesMatchPattern ImageFilesMatchPattern {
            get { return ImageFilesMatchPatternInternal; }
            set {
                if (ImageFilesMatchPatternInternal.Equals(value)) {
                    return;
                }
                ImageFilesMatchPatternInternal = value;
                OnPropertyChanged("ImageFilesMatchPattern");
            }
        }

        private IImagesMatchPattern ImageFilesExcludePatternInternal {
            get {
                if (mImageFilesExcludePattern == null) {
                    if (!GetPatternFromSetting(MatchSettingsKeys.ImageFilesExcludePattern, out mImageFilesExcludePattern, false)) {
                        mImageFilesExcludePattern = new DefaultExcludePattern();
                    }
                }
                return mImageFilesExcludePattern;
            }
            set {
                mImageFilesExcludePattern = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ImageFilesExcludePattern, MatchPatternSerializer.ConvertToString(mImageFilesExcludePattern));
            }
        }

        public IImagesMatchPattern ImageFilesExcludePattern {
            get { return ImageFilesExcludePatternInternal; }
            set {
                if (ImageFilesExcludePatternInternal.Equals(value)) {
                    return;
                }
                ImageFilesExcludePatternInternal = value;
                OnPropertyChanged("ImageFilesExcludePattern");
            }
        }

        private ExistingPreviewsMode ExistingPreviewsModeInternal {
            get {
                if (!mExistingPreviewsMode.HasValue) {
                    var existingPreviewsMode = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.ExistingPreviewsMode);
                    if (!String.IsNullOrEmpty(existingPreviewsMode)) {
                        mExistingPreviewsMode = (ExistingPreviewsMode)Enum.Parse(typeof(ExistingPreviewsMode), existingPreviewsMode);
                    }
                    else {
                        // Missing or empty text means existing previews are removed.
                        mExistingPreviewsMode = ExistingPreviewsMode.RemoveExistingPreviews;
                    }
                }
                return mExistingPreviewsMode.Value;
            }
            set {
                mExistingPreviewsMode = value;
                mSettingsProvider.SetStringValue(MatchSettingsKeys.ExistingPreviewsMode, mExistingPreviewsMode.ToString());
            }
        }

        public ExistingPreviewsMode ExistingPreviewsMode {
            get { return ExistingPreviewsModeInternal; }
            set {
                if (ExistingPreviewsModeInternal == value) {
                    return;
                }
                ExistingPreviewsModeInternal = value;
                OnPropertyChanged("ExistingPreviewsMode");
            }
        }

        private bool AddNewPreviewsAsLastInternal {
            get {
                if (!mAddNewPreviewsAsLast.HasValue) {
                    // Unlike the other flags, this one defaults to true, so it checks Exists first
                    // and reads with GetBoolValue only when the key is present, instead of passing
                    // a false fallback.
                    if (!mSettingsProvider.Exists(MatchSettingsKeys.AddNewPreviewsAsLast)) {
                        mAddNewPreviewsAsLast = true;
                    }
                    else {
                        mAddNewPreviewsAsLast = mSettingsProvider.GetBoolValue(MatchSettingsKeys.AddNewPreviewsAsLast);
                    }
                }
                return mAddNewPreviewsAsLast.Value;
            }
            set {
                mAddNewPreviewsAsLast = value;
                mSettingsProvider.SetBoolValue(MatchSettingsKeys.AddNewPreviewsAsLast, value);
            }
        }

        public bool AddNewPreviewsAsLast {
            get { return AddNewPreviewsAsLastInternal; }
            set {
                if (AddNewPreviewsAsLastInternal == value) {
                    return;
                }
                AddNewPreviewsAsLastInternal = value;
                OnPropertyChanged("AddNewPreviewsAsLast");
            }
        }

        private bool AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal {
            get {
                if (!mAutoHideImagesFilesAfterAutoAssignedAsPreviews.HasValue) {
                    mAutoHideImagesFilesAfterAutoAssignedAsPreviews = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.AutoHideImageFilesAfterAutoAssignedAsPreviews, false);
                }
                return mAutoHideImagesFilesAfterAutoAssignedAsPreviews.Value;
            }
            set {
                mAutoHideImagesFilesAfterAutoAssignedAsPreviews = value;
                mSettingsProvider.SetBoolValue(MatchSettingsKeys.AutoHideImageFilesAfterAutoAssignedAsPreviews, value);
            }
        }

        public bool AutoHideImageFilesAfterAutoAssignedAsPreviews {
            get { return AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal; }
            set {
                if (AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal == value) {
                    return;
                }
                AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal = value;
                OnPropertyChanged("AutoHideImageFilesAfterAutoAssignedAsPreviews");
            }
        }

        private bool IncludeLatestVersionItemsOnlyInternal {
            get {
                if (!mIncludeLatestVersionItemsOnly.HasValue) {
                    mIncludeLatestVersionItemsOnly = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeLatestVersionItemsOnly, false);
                }
                return mIncludeLatestVersionItemsOnly.Value;
            }
            set {
                mIncludeLatestVersionItemsOnly = value;
                mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeLatestVersionItemsOnly, value);
            }
        }

        public bool IncludeLatestVersionItemsOnly {
            get { return IncludeLatestVersionItemsOnlyInternal; }
            set {
                if (IncludeLatestVersionItemsOnlyInternal == value) {
                    return;
                }
                IncludeLatestVersionItemsOnlyInternal = value;
                OnPropertyChanged("IncludeLatestVersionItemsOnly");
            }
        }

        private bool IncludeLatestVersionImagesOnlyInternal {
            get {
                if (!mIncludeLatestVersionImagesOnly.HasValue) {
                    mIncludeLatestVersionImagesOnly = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeLatestVersionImagesOnly, false);
                }
                return mIncludeLatestVersionImagesOnly.Value;
            }
            set {
                mIncludeLatestVersionImagesOnly = value;
                mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeLatestVersionImagesOnly, value);
            }
        }

        public bool IncludeLatestVersionImagesOnly {
            get { return IncludeLatestVersionImagesOnlyInternal; }
            set {
                if (IncludeLatestVersionImagesOnlyInternal == value) {
                    return;
                }
                IncludeLatestVersionImagesOnlyInternal = value;
                OnPropertyChanged("IncludeLatestVersionImagesOnly");
            }
        }

        /// <summary>
        /// Raised only by the public setters after the store write, with the public property's
        /// name. Internal setters and lazy loads raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [ImportingConstructor]
        public ItemsPreviewsMatchSettings(IFileSystem fileSystem, IItemTypeSystem typeSystem, IPluginSettingsProvider settingProvider) {

            // The provider is initialized with the tool name here, before any property can read or
            // write a key through it.
            mSettingsProvider = settingProvider;
            mSettingsProvider.Initialize("AutoAssignPreviewsTool");

            // Concatenates the model and material extensions and keeps each extension's Value.
            // ToArray takes a snapshot, so later reads don't enumerate the type system again.
            SupportedFileFormats = typeSystem.ModelItemType.AllExtensions.Concat(typeSystem.MaterialItemType.AllExtensions)
                .Select(e => e.Value).ToArray();

            // Image extensions are snapshotted the same way, separately from the item formats.
            SupportedImageFileFormats = typeSystem.ImageItemType.AllExtensions.Select(e => e.Value).ToArray();
        }

        /// <summary>
        /// Puts the separator after every entry, including the last: ["jpg", "png"] with ';' gives
        /// "jpg;png;", and an empty sequence gives an empty string, which ReadStrings turns back
        /// into an empty array.
        /// </summary>
        private string MakeString(IEnumerable<string> strings, char separator) {
            var sb = new StringBuilder();
            // An IList is walked by index and any other sequence by foreach; both produce the same
            // text.
            var stringsList = strings as IList<string>;
            if (stringsList != null) {
                for (int i = 0; i < stringsList.Count; i++) {
                    sb.Append(stringsList[i]);
                    sb.Append(separator);
                }
            }
            else {
                foreach (var s in strings) {
                    sb.Append(s);
                    sb.Append(separator);

                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// RemoveEmptyEntries drops the trailing empty piece left by MakeString and any pieces from
        /// doubled separators, so "jpg;;png;" gives two entries.
        /// </summary>
        private string[] ReadStrings(string joinedStrings, char separator) {
            return joinedStrings.Split(new [] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Turns a stored pattern string into a pattern and returns true when it produced one. A
        /// missing key and an empty value are treated alike: with defaultIfEmpty true they give a
        /// DefaultMatchPattern; otherwise pattern stays null and false is returned so the caller
        /// can choose its own default.
        /// </summary>
        private bool GetPatternFromSetting(ushort key, out MatchPattern pattern, bool defaultIfEmpty = true) {
            pattern = null;
            string matchPatternSettingsValue = string.Empty;
            if (mSettingsProvider.Exists(key)) {
                matchPatternSettingsValue = mSettingsProvider.GetStringValue(key);
            }
            if (!string.IsNullOrEmpty(matchPatternSettingsValue)) {
                // A non-empty value is handed to the serializer as it is, and true is returned
                // without checking what CreateFromString gave back.
                pattern = MatchPatternSerializer.CreateFromString(matchPatternSettingsValue);
                return true;
            }
            if (defaultIfEmpty) {
                pattern = new DefaultMatchPattern();
                return true;
            }
            return false;
        }

        /// <summary>
        /// An out argument must match its parameter type exactly, so each pattern interface gets a
        /// wrapper that fills a MatchPattern and assigns it to the interface-typed variable. The
        /// assignment compiles because MatchPattern converts implicitly to that interface.
        /// </summary>
        private bool GetPatternFromSetting(ushort key, out IItemsMatchPattern pattern, bool defaultIfEmpty = true) {
            pattern = null;
            MatchPattern tmp;
            var result = GetPatternFromSetting(key, out tmp, defaultIfEmpty);
            pattern = tmp;
            return result;
        }

        /// <summary>
        /// Same wrapper for folder patterns, used by both folder properties.
        /// </summary>
        private bool GetPatternFromSetting(ushort key, out IFoldersMatchPattern pattern, bool defaultIfEmpty = true) {
            pattern = null;
            MatchPattern tmp;
            var result = GetPatternFromSetting(key, out tmp, defaultIfEmpty);
            pattern = tmp;
            return result;
        }

        /// <summary>
        /// Same wrapper for image file patterns, used by both image properties.
        /// </summary>
        private bool GetPatternFromSetting(ushort key, out IImagesMatchPattern pattern, bool defaultIfEmpty = true) {
            pattern = null;
            MatchPattern tmp;
            var result = GetPatternFromSetting(key, out tmp, defaultIfEmpty);
            pattern = tmp;
            return result;
        }

        private void OnPropertyChanged(string propertyName) {
            // Copying the delegate to a local means that a handler removed on another thread
            // between the null check and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
