/*
 * Holds the settings for automatically assigning image files as previews to items, and persists
 * each one through an IPluginSettingsProvider opened under the "AutoAssignPreviewsTool" name.
 * Every setting has three layers. A cache field starts null. A private "Internal" property loads
 * the field from the provider on its first read, falling back to a default, and writes through to
 * the provider on set. A public property skips the write when the value is unchanged, then raises
 * PropertyChanged. Enums are stored as their names, format lists as ';'-joined strings, and
 * patterns as strings produced by MatchPatternSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connecter.Extensibility;
using Connecter.Tools;
using sybelio.IO;
using System.ComponentModel.Composition;
using System.ComponentModel;

namespace Connecter.Model.Tools
{
	/// <summary>
	/// The Shared creation policy makes the container hand out a single instance, so the cached
	/// values and the PropertyChanged subscribers are common to every importer of
	/// IItemPreviewsMatchSettings.
	/// </summary>
	[Export(typeof(IItemPreviewsMatchSettings))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ItemsPreviewsMatchSettings : IItemPreviewsMatchSettings, INotifyPropertyChanged
	{
		//Fields
		#region --------------------------------------------FIELDS--------------------------------------------

		private readonly IPluginSettingsProvider mSettingsProvider;

		/// <summary>
		/// A null nullable field means the setting has not been read from the provider yet; the
		/// matching Internal getter fills it once and reuses it afterwards.
		/// </summary>
		private bool? mIncludeSubrepositories;
		private AutoAssignPreviewsRepositoryMode? mRepositoryMode;
		private ItemPreviewMatchDirectoryMode? mDirectoryMode;

		/// <summary>
		/// A null reference means the list has not been loaded; the getters fill it from the
		/// provider or from the supported-format lists.
		/// </summary>
		private IEnumerable<string> mImagesFileFormats;
		private IEnumerable<string> mItemsFileFormats;

		/// <summary>
		/// A null pattern field triggers a load from the provider on the next read, so assigning
		/// null to a field makes the following get reload it.
		/// </summary>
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

		#endregion
		#region --------------------------------------------KEYS--------------------------------------------

		/// <summary>
		/// Each number is the key under which the provider stores one setting. Renumbering a key
		/// would read previously stored values into a different setting.
		/// </summary>
		private static class MatchSettingsKeys
		{
			public static readonly UInt16 IncludeSubrepositories = 0;
			public static readonly UInt16 RepositoryMode = 1;
			public static readonly UInt16 DirectoryMode = 2;

			public static readonly UInt16 ImagesFileFormats = 3;
			public static readonly UInt16 ItemsFileFormats = 4;

			public static readonly UInt16 ExistingPreviewsMode = 5;

			public static readonly UInt16 AddNewPreviewsAsLast = 6;
			public static readonly UInt16 AutoHideImageFilesAfterAutoAssignedAsPreviews = 7;
			public static readonly UInt16 IncludeLatestVersionItemsOnly = 8;
			public static readonly UInt16 IncludeLatestVersionImagesOnly = 9;

			public static readonly UInt16 FoldersMatchPattern = 10;
			public static readonly UInt16 FoldersExcludePattern = 11;

			public static readonly UInt16 ItemsMatchPattern = 12;
			public static readonly UInt16 ItemsExcludePattern = 13;

			public static readonly UInt16 ImageFilesMatchPattern = 14;
			public static readonly UInt16 ImageFilesExcludePattern = 15;
		}

		#endregion

		//Properties
		#region -------------------------------------PROPERTIES INTERNAL--------------------------------------

		private bool IncludeSubrepositoriesInternal
		{
			get
			{
				// Lazy load: the provider is queried only on the first read, and later reads
				// return the cached value.
				if (mIncludeSubrepositories == null)
				{
					mIncludeSubrepositories = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeSubrepositories);
				}

				return mIncludeSubrepositories.Value;
			}

			set
			{
				mIncludeSubrepositories = value;
				// Write-through: the cache is updated first, then the provider, so a later read
				// never goes back to the provider for this value.
				mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeSubrepositories, value);
			}
		}
		private AutoAssignPreviewsRepositoryMode RepositoryModeInternal
		{
			get
			{
				if (mRepositoryMode == null)
				{
					// The setter stores the enum as its name, and here it is parsed back. A
					// missing or empty value falls back to SameRepositoryAsModel, while a stored
					// name that matches no member makes Enum.Parse throw.
					var value = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.RepositoryMode);

					if (!String.IsNullOrEmpty(value))
					{
						mRepositoryMode = (AutoAssignPreviewsRepositoryMode)Enum.Parse(typeof(AutoAssignPreviewsRepositoryMode), value);
					}
					else
					{
						mRepositoryMode = AutoAssignPreviewsRepositoryMode.SameRepositoryAsModel;
					}
				}

				return mRepositoryMode.Value;
			}

			set
			{
				mRepositoryMode = value;
				// ToString on the nullable with a value yields the enum member name, which is the
				// form the getter parses back with Enum.Parse.
				mSettingsProvider.SetStringValue(MatchSettingsKeys.RepositoryMode, mRepositoryMode.ToString());
			}
		}
		private ItemPreviewMatchDirectoryMode DirectoryModeInternal
		{
			get
			{
				if (mDirectoryMode == null)
				{
					var value = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.DirectoryMode);

					if (!String.IsNullOrEmpty(value))
					{
						mDirectoryMode = (ItemPreviewMatchDirectoryMode)Enum.Parse(typeof(ItemPreviewMatchDirectoryMode), value);
					}
					else
					{
						// Missing or empty stored value defaults to CurrentDirectory.
						mDirectoryMode = ItemPreviewMatchDirectoryMode.CurrentDirectory;
					}
				}

				return mDirectoryMode.Value;
			}

			set
			{
				mDirectoryMode = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.DirectoryMode, mDirectoryMode.ToString());
			}
		}

		private IEnumerable<string> ImagesFileFormatsInternal
		{
			get
			{
				if (mImagesFileFormats == null)
				{
					// Exists separates "never saved" from "saved". Only an absent key falls back
					// to every supported image format. A stored empty string parses to an empty
					// array, meaning no formats at all.
					if (mSettingsProvider.Exists(MatchSettingsKeys.ImagesFileFormats) == false)
					{
						// ToArray gives the cache its own array, separate from the
						// SupportedImageFileFormats array.
						mImagesFileFormats = SupportedImageFileFormats.ToArray();
					}
					else
					{
						mImagesFileFormats = ReadStrings(mSettingsProvider.GetStringValue(MatchSettingsKeys.ImagesFileFormats), ';');
					}
				}

				return mImagesFileFormats;
			}

			set
			{
				mImagesFileFormats = value;
				// MakeString writes a separator after every entry, e.g. ["png","jpg"] becomes
				// "png;jpg;". ReadStrings later drops the trailing empty entry and restores
				// ["png","jpg"].
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ImagesFileFormats, MakeString(mImagesFileFormats, ';'));
			}
		}
		private IEnumerable<string> ItemsFileFormatsInternal
		{
			get
			{
				if (mItemsFileFormats == null)
				{
					if (mSettingsProvider.Exists(MatchSettingsKeys.ItemsFileFormats) == false)
					{
						// The default item formats are the model and material extensions combined
						// in the constructor.
						mItemsFileFormats = SupportedFileFormats.ToArray();
					}
					else
					{
						mItemsFileFormats = ReadStrings(mSettingsProvider.GetStringValue(MatchSettingsKeys.ItemsFileFormats), ';');
					}
				}

				return mItemsFileFormats;
			}

			set
			{
				mItemsFileFormats = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsFileFormats, MakeString(mItemsFileFormats, ';'));
			}
		}

		private IFoldersMatchPattern FoldersMatchPatternInternal
		{
			get
			{
				if (mFoldersMatchPattern == null)
				{
					// With defaultIfEmpty left true, an absent or empty stored string yields a
					// DefaultMatchPattern, and the helper returns true; the return value is not
					// needed here.
					GetPatternFromSetting(MatchSettingsKeys.FoldersMatchPattern, out mFoldersMatchPattern);
				}

				return mFoldersMatchPattern;
			}

			set
			{
				mFoldersMatchPattern = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.FoldersMatchPattern, MatchPatternSerializer.ConvertToString(mFoldersMatchPattern));
			}
		}
		private IFoldersMatchPattern FoldersExcludePatternInternal
		{
			get
			{
				if (mFoldersExcludePattern == null)
				{
					// defaultIfEmpty is false so that an absent or empty value falls through to
					// DefaultExcludePattern rather than DefaultMatchPattern.
					if (GetPatternFromSetting(MatchSettingsKeys.FoldersExcludePattern, out mFoldersExcludePattern, false) == false)
					{
						mFoldersExcludePattern = new DefaultExcludePattern();
					}
				}

				return mFoldersExcludePattern;
			}

			set
			{
				mFoldersExcludePattern = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.FoldersExcludePattern, MatchPatternSerializer.ConvertToString(mFoldersExcludePattern));
			}
		}

		private IItemsMatchPattern ItemsMatchPatternInternal
		{
			get
			{
				if (mItemsMatchPattern == null)
				{
					GetPatternFromSetting(MatchSettingsKeys.ItemsMatchPattern, out mItemsMatchPattern);
				}

				return mItemsMatchPattern;
			}

			set
			{
				mItemsMatchPattern = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsMatchPattern, MatchPatternSerializer.ConvertToString(mItemsMatchPattern));
			}
		}
		private IItemsMatchPattern ItemsExcludePatternInternal
		{
			get
			{
				if (mItemsExcludePattern == null)
				{
					if (GetPatternFromSetting(MatchSettingsKeys.ItemsExcludePattern, out mItemsExcludePattern, false) == false)
					{
						mItemsExcludePattern = new DefaultExcludePattern();
					}
				}

				return mItemsExcludePattern;
			}

			set
			{
				mItemsExcludePattern = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ItemsExcludePattern, MatchPatternSerializer.ConvertToString(mItemsExcludePattern));
			}
		}

		private IImagesMatchPattern ImageFilesMatchPatternInternal
		{
			get
			{
				if (mImageFilesMatchPattern == null)
				{
					if (GetPatternFromSetting(MatchSettingsKeys.ImageFilesMatchPattern, out mImageFilesMatchPattern, false) == false)
					{
						// Image match patterns fall back to DefaultImageFilesMatchPattern rather
						// than the generic default.
						mImageFilesMatchPattern = new DefaultImageFilesMatchPattern();
					}
				}

				return mImageFilesMatchPattern;
			}

			set
			{
				mImageFilesMatchPattern = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ImageFilesMatchPattern, MatchPatternSerializer.ConvertToString(mImageFilesMatchPattern));
			}
		}

		/// <summary>
		/// If this pattern is empty string, only default exclude patterns are used.
		/// </summary>
		private IImagesMatchPattern ImageFilesExcludePatternInternal
		{
			get
			{
				if (mImageFilesExcludePattern == null)
				{
					if (GetPatternFromSetting(MatchSettingsKeys.ImageFilesExcludePattern, out mImageFilesExcludePattern, false) == false)
					{
						mImageFilesExcludePattern = new DefaultExcludePattern();
					}
				}

				return mImageFilesExcludePattern;
			}

			set
			{
				mImageFilesExcludePattern = value;
				// A null pattern is stored as an empty string and the cache becomes null. The next
				// get then rereads the empty string and substitutes DefaultExcludePattern.
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ImageFilesExcludePattern, mImageFilesExcludePattern == null ? string.Empty : MatchPatternSerializer.ConvertToString(mImageFilesExcludePattern));
			}
		}

		private ExistingPreviewsMode ExistingPreviewsModeInternal
		{
			get
			{
				if (mExistingPreviewsMode == null)
				{
					var value = mSettingsProvider.TryGetStringValue(MatchSettingsKeys.ExistingPreviewsMode);

					if (!String.IsNullOrEmpty(value))
					{
						mExistingPreviewsMode = (ExistingPreviewsMode)Enum.Parse(typeof(ExistingPreviewsMode), value);
					}
					else
					{
						// Missing or empty stored value defaults to OverwriteFirst.
						mExistingPreviewsMode = ExistingPreviewsMode.OverwriteFirst;
					}
				}

				return mExistingPreviewsMode.Value;
			}

			set
			{
				mExistingPreviewsMode = value;
				mSettingsProvider.SetStringValue(MatchSettingsKeys.ExistingPreviewsMode, mExistingPreviewsMode.ToString());
			}
		}

		private bool AddNewPreviewsAsLastInternal
		{
			get
			{
				if (mAddNewPreviewsAsLast == null)
				{
					// Unlike the other bool settings, this one checks Exists and defaults to true
					// when the key was never saved.
					if (!mSettingsProvider.Exists(MatchSettingsKeys.AddNewPreviewsAsLast))
					{
						mAddNewPreviewsAsLast = true;
					}
					else
					{
						mAddNewPreviewsAsLast = mSettingsProvider.GetBoolValue(MatchSettingsKeys.AddNewPreviewsAsLast);
					}
				}

				return mAddNewPreviewsAsLast.Value;
			}

			set
			{
				mAddNewPreviewsAsLast = value;
				mSettingsProvider.SetBoolValue(MatchSettingsKeys.AddNewPreviewsAsLast, value);
			}
		}
		private bool AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal
		{
			get
			{
				if (mAutoHideImagesFilesAfterAutoAssignedAsPreviews == null)
				{
					// This bool is read through TryGetBoolValue, with no explicit default in this
					// class.
					mAutoHideImagesFilesAfterAutoAssignedAsPreviews = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.AutoHideImageFilesAfterAutoAssignedAsPreviews);
				}

				return mAutoHideImagesFilesAfterAutoAssignedAsPreviews.Value;
			}

			set
			{
				mAutoHideImagesFilesAfterAutoAssignedAsPreviews = value;
				mSettingsProvider.SetBoolValue(MatchSettingsKeys.AutoHideImageFilesAfterAutoAssignedAsPreviews, value);
			}
		}
		private bool IncludeLatestVersionItemsOnlyInternal
		{
			get
			{
				if (mIncludeLatestVersionItemsOnly == null)
				{
					mIncludeLatestVersionItemsOnly = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeLatestVersionItemsOnly);
				}

				return mIncludeLatestVersionItemsOnly.Value;
			}

			set
			{
				mIncludeLatestVersionItemsOnly = value;
				mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeLatestVersionItemsOnly, value);
			}
		}
		private bool IncludeLatestVersionImagesOnlyInternal
		{
			get
			{
				if (mIncludeLatestVersionImagesOnly == null)
				{
					mIncludeLatestVersionImagesOnly = mSettingsProvider.TryGetBoolValue(MatchSettingsKeys.IncludeLatestVersionImagesOnly);
				}

				return mIncludeLatestVersionImagesOnly.Value;
			}

			set
			{
				mIncludeLatestVersionImagesOnly = value;
				mSettingsProvider.SetBoolValue(MatchSettingsKeys.IncludeLatestVersionImagesOnly, value);
			}
		}

		#endregion

		#region -------------------------------------PROPERTIES-PUBLIC---------------------------------------

		// Match files parameters

		public bool IncludeSubrepositories
		{
			get
			{
				return IncludeSubrepositoriesInternal;
			}

			set
			{
				// The comparison goes through the Internal getter, which loads the value first. An
				// unchanged value causes neither a provider write nor a PropertyChanged event.
				if (IncludeSubrepositoriesInternal == value)
					return;

				IncludeSubrepositoriesInternal = value;
				OnPropertyChanged(nameof(IncludeSubrepositories));
			}
		}
		public AutoAssignPreviewsRepositoryMode RepositoryMode
		{
			get
			{
				return RepositoryModeInternal;
			}

			set
			{
				if (RepositoryModeInternal == value)
					return;

				RepositoryModeInternal = value;
				OnPropertyChanged(nameof(RepositoryMode));
			}
		}
		public ItemPreviewMatchDirectoryMode DirectoryMode
		{
			get
			{
				return DirectoryModeInternal;
			}

			set
			{
				if (DirectoryModeInternal == value)
					return;

				DirectoryModeInternal = value;
				OnPropertyChanged(nameof(DirectoryMode));
			}
		}

		/// <summary>
		/// Set once in the constructor from the item type system; these lists also serve as the
		/// defaults for the format settings.
		/// </summary>
		public IEnumerable<string> SupportedFileFormats
		{
			get;
			private set;
		}
		public IEnumerable<string> SupportedImageFileFormats
		{
			get;
			private set;
		}

		public IEnumerable<string> ImagesFileFormats
		{
			get
			{
				return ImagesFileFormatsInternal;
			}

			set
			{
				// IEnumerable comparison is by reference, so a new sequence with the same contents
				// still counts as a change and is persisted and announced.
				if (ImagesFileFormatsInternal == value)
					return;

				ImagesFileFormatsInternal = value;
				OnPropertyChanged(nameof(ImagesFileFormats));
			}
		}
		public IEnumerable<string> ItemsFileFormats
		{
			get
			{
				return ItemsFileFormatsInternal;
			}

			set
			{
				if (ItemsFileFormatsInternal == value)
					return;

				ItemsFileFormatsInternal = value;
				OnPropertyChanged(nameof(ItemsFileFormats));
			}
		}

		public IFoldersMatchPattern FoldersMatchPattern
		{
			get
			{
				return FoldersMatchPatternInternal;
			}

			set
			{
				// The current pattern's Equals decides whether the new value counts as unchanged.
				// The getter supplies a default pattern when none is stored, so the current
				// pattern is loaded before the call.
				if (FoldersMatchPatternInternal.Equals(value))
					return;

				FoldersMatchPatternInternal = value;
				OnPropertyChanged(nameof(FoldersMatchPattern));
			}
		}
		public IFoldersMatchPattern FoldersExcludePattern
		{
			get
			{
				return FoldersExcludePatternInternal;
			}

			set
			{
				if (FoldersExcludePatternInternal.Equals(value))
					return;

				FoldersExcludePatternInternal = value;
				OnPropertyChanged(nameof(FoldersExcludePattern));
			}
		}

		public IItemsMatchPattern ItemsMatchPattern
		{
			get
			{
				return ItemsMatchPatternInternal;
			}

			set
			{
				// Reading ItemsMatchPatternInternal loads the field before
				// mItemsMatchPattern.Equals is called on it.
				if (ItemsMatchPatternInternal != null && mItemsMatchPattern.Equals(value))
					return;

				ItemsMatchPatternInternal = value;
				OnPropertyChanged(nameof(ItemsMatchPattern));
			}
		}
		public IItemsMatchPattern ItemsExcludePattern
		{
			get
			{
				return ItemsExcludePatternInternal;
			}

			set
			{
				if (ItemsExcludePatternInternal.Equals(value))
					return;

				ItemsExcludePatternInternal = value;
				OnPropertyChanged(nameof(ItemsExcludePattern));
			}
		}

		public IImagesMatchPattern ImageFilesMatchPattern
		{
			get
			{
				return ImageFilesMatchPatternInternal;
			}

			set
			{
				if (ImageFilesMatchPatternInternal.Equals(value))
					return;

				ImageFilesMatchPatternInternal = value;
				OnPropertyChanged(nameof(ImageFilesMatchPattern));
			}
		}
		public IImagesMatchPattern ImageFilesExcludePattern
		{
			get
			{
				return ImageFilesExcludePatternInternal;
			}

			set
			{
				// Assigning null passes through to the Internal setter, which stores an empty
				// string; reading afterwards returns a DefaultExcludePattern.
				if (ImageFilesExcludePatternInternal.Equals(value))
					return;

				ImageFilesExcludePatternInternal = value;
				OnPropertyChanged(nameof(ImageFilesExcludePattern));
			}
		}

		// Apply preview parameters
		public ExistingPreviewsMode ExistingPreviewsMode
		{
			get
			{
				return ExistingPreviewsModeInternal;
			}

			set
			{
				if (ExistingPreviewsModeInternal == value)
					return;

				ExistingPreviewsModeInternal = value;
				OnPropertyChanged(nameof(ExistingPreviewsMode));
			}
		}
		public bool AddNewPreviewsAsLast
		{
			get
			{
				return AddNewPreviewsAsLastInternal;
			}

			set
			{
				if (AddNewPreviewsAsLastInternal == value)
					return;

				AddNewPreviewsAsLastInternal = value;
				OnPropertyChanged(nameof(AddNewPreviewsAsLast));
			}
		}

		// Hide assigned images files
		public bool AutoHideImageFilesAfterAutoAssignedAsPreviews
		{
			get
			{
				return AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal;
			}

			set
			{
				if (AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal == value)
					return;

				AutoHideImageFilesAfterAutoAssignedAsPreviewsInternal = value;
				OnPropertyChanged(nameof(AutoHideImageFilesAfterAutoAssignedAsPreviews));
			}
		}

		// Include only latest versions
		public bool IncludeLatestVersionItemsOnly
		{
			get
			{
				return IncludeLatestVersionItemsOnlyInternal;
			}

			set
			{
				if (IncludeLatestVersionItemsOnlyInternal == value)
					return;

				IncludeLatestVersionItemsOnlyInternal = value;
				OnPropertyChanged(nameof(IncludeLatestVersionItemsOnly));
			}
		}
		public bool IncludeLatestVersionImagesOnly
		{
			get
			{
				return IncludeLatestVersionImagesOnlyInternal;
			}

			set
			{
				if (IncludeLatestVersionImagesOnlyInternal == value)
					return;

				IncludeLatestVersionImagesOnlyInternal = value;
				OnPropertyChanged(nameof(IncludeLatestVersionImagesOnly));
			}
		}

		#endregion

		//Events
		#region --------------------------------------------EVENTS--------------------------------------------

		private event PropertyChangedEventHandler PropertyChangedInternal;
		/// <summary>
		/// The public event only forwards subscriptions to the private event, which
		/// OnPropertyChanged raises.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { PropertyChangedInternal += value; }
			remove { PropertyChangedInternal -= value; }
		}

		#endregion

		//Constructor
		#region -------------------------------------CONSTRUCTOR---------------------------------------------

		[ImportingConstructor]
		public ItemsPreviewsMatchSettings(IFileSystem fileSystem, IItemTypeSystem typeSystem, IPluginSettingsProvider settingProvider)
		{
			// Initialize runs before any setting is read. All getters are lazy, so the provider is
			// first queried only after construction completes.
			mSettingsProvider = settingProvider;
			mSettingsProvider.Initialize("AutoAssignPreviewsTool");

			// Both format lists are copied into arrays at construction, so later changes to the
			// type system's sequences are not reflected here.
			SupportedFileFormats = typeSystem.ModelFileExtensions.Concat(typeSystem.MaterialFileExtensions).ToArray();
			SupportedImageFileFormats = typeSystem.ImageFileExtensions.ToArray();
		}

		#endregion

		// Helper functions
		#region -------------------------------------HELPER FUNCTIONS----------------------------------------

		private string MakeString(IEnumerable<string> strings, char separator)
		{
			// Both branches produce the same text, e.g. ["a","b"] becomes "a;b;". The IList branch
			// indexes directly instead of using an enumerator.
			StringBuilder builder = new StringBuilder();
			var list = strings as IList<string>;

			if (list != null)
			{
				var count = list.Count;

				for (int i = 0; i < count; i++)
				{
					builder.Append(list[i]);
					builder.Append(separator);
				}
			}
			else
			{
				foreach (var item in strings)
				{
					builder.Append(item);
					builder.Append(separator);
				}
			}

			return builder.ToString();
		}

		private string[] ReadStrings(string stringsstr, char separator)
		{
			// RemoveEmptyEntries drops the trailing empty piece left by MakeString and any doubled
			// separators. An empty string yields an empty array.
			var strings = stringsstr.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
			return strings;
		}

		/// <summary>
		/// Core loader shared by the typed overloads. It returns true with a deserialized pattern
		/// when a non-empty string is stored, true with a DefaultMatchPattern when the string is
		/// empty or absent and defaultIfEmpty is set, and otherwise false with pattern left null.
		/// </summary>
		private bool GetPatternFromSetting(UInt16 key, out MatchPattern pattern, bool defaultIfEmpty = true)
		{
			pattern = null;

			var patternStr = string.Empty;

			// An absent key leaves patternStr empty, so missing and empty settings take the same
			// default path.
			if (mSettingsProvider.Exists(key))
			{
				patternStr = mSettingsProvider.GetStringValue(key);
			}

			if (!string.IsNullOrEmpty(patternStr))
			{
				// The stored text is turned back into a pattern by the same serializer the setters
				// use to write it.
				pattern = MatchPatternSerializer.CreateFromString(patternStr);
				return true;
			}
			else if (defaultIfEmpty)
			{
				pattern = new DefaultMatchPattern();
				return true;
			}

			return false;
		}
		/// <summary>
		/// An out argument must match the parameter type exactly, so each interface-typed overload
		/// loads into a MatchPattern local and then assigns it, relying on MatchPattern converting
		/// to the interface.
		/// </summary>
		private bool GetPatternFromSetting(UInt16 key, out IItemsMatchPattern pattern, bool defaultIfEmpty = true)
		{
			pattern = null;

			MatchPattern pat;
			var result = GetPatternFromSetting(key, out pat, defaultIfEmpty);
			pattern = pat;

			return result;
		}
		/// <summary>
		/// Same forwarding as the item overload, for folder patterns.
		/// </summary>
		private bool GetPatternFromSetting(UInt16 key, out IFoldersMatchPattern pattern, bool defaultIfEmpty = true)
		{
			pattern = null;

			MatchPattern pat;
			var result = GetPatternFromSetting(key, out pat, defaultIfEmpty);
			pattern = pat;

			return result;
		}
		/// <summary>
		/// Same forwarding as the item overload, for image file patterns.
		/// </summary>
		private bool GetPatternFromSetting(UInt16 key, out IImagesMatchPattern pattern, bool defaultIfEmpty = true)
		{
			pattern = null;

			MatchPattern pat;
			var result = GetPatternFromSetting(key, out pat, defaultIfEmpty);
			pattern = pat;

			return result;
		}

		/// <summary>
		/// Raised only by the public setters after a changed value has been stored, with the public
		/// property name.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null and nothing is raised.
			if (PropertyChangedInternal != null)
				PropertyChangedInternal(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
