/*
 * Settings for matching assets to preview images, exposed through property-change notification and
 * partly saved as JSON. Assigning FileFormats or ImageFileFormats hooks their change events and at
 * once rebuilds the flat extension lists ItemsFileFormats and ImagesFileFormats, which later edits
 * keep in step. The folder scope is stored as a three-way UseRepositoriesOption and shown to the
 * base interface as a two-way mode plus an include-subfolders flag. Properties marked JsonIgnore
 * are runtime values, derived or assigned by callers, and are not saved.
 */
using sybelio.ComponentModel;
using Connecter.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;

namespace Connecter.Components.AutoAssignPreviews
{
	public class ItemPreviewsMatchSettings_v2 : NotifyingPropertyChangeObject, IItemPreviewsMatchSettings_v2
	{
		//member
		private FileFormatsSettingWithActivationList mFileFormats;
		private FileFormatsSetting mImageFileFormats;
		private ItemPreviewMatchDirectoryMode mDirectoryMode;
		private string mDirectoryModeDisplay;

		#region Assets and Previews File Formats
		public FileFormatsSettingWithActivationList FileFormats
		{
			get { return mFileFormats; }
			set
			{
				if (mFileFormats != null)
					foreach (var item in mFileFormats)
					{
						item.IsActiveChanged -= OnSettingIsActiveChangedEventHandler;
						item.ExtensionsChanged -= OnExtensionsChangedEventHandler;
					}

				mFileFormats = value;

				// Only items in the list at assignment time are subscribed. A null list leaves
				// ItemsFileFormats at its last value.
				if (mFileFormats != null)
				{
					foreach (var item in mFileFormats)
					{
						item.IsActiveChanged += OnSettingIsActiveChangedEventHandler;
						item.ExtensionsChanged += OnExtensionsChangedEventHandler;
					}

					// Rebuilds the snapshot right away, so it matches the new list without waiting
					// for a change event.
					SyncExtensions();
				}
			}
		}

		public FileFormatsSetting ImageFileFormats
		{
			get { return mImageFileFormats; }
			set
			{
				if (mImageFileFormats != null)
				{
					mImageFileFormats.ExtensionsChanged -= OnImageFileFormatsExtensionsChangedEventHandler;
				}

				mImageFileFormats = value;

				if (mImageFileFormats != null)
				{
					mImageFileFormats.ExtensionsChanged += OnImageFileFormatsExtensionsChangedEventHandler;
					SyncImageFileFormats();
				}
			}
		}
		#endregion

		#region Folders option
		public UseRepositoriesOption RepositoryMode { get; set; }
		AutoAssignPreviewsRepositoryMode IItemPreviewsMatchSettingsBase.RepositoryMode
		{
			// Both SelectedFolder and SelectedFolderAndSubfodlers map to SelectedFolder; whether
			// subfolders are included is read through IncludeSubrepositories.
			get { return RepositoryMode != UseRepositoriesOption.AllFolders ? AutoAssignPreviewsRepositoryMode.SelectedFolder : AutoAssignPreviewsRepositoryMode.AllFolders; }
			// Any value other than SelectedFolder becomes AllFolders. Assigning SelectedFolder
			// also replaces an earlier SelectedFolderAndSubfodlers choice.
			set { RepositoryMode = value == AutoAssignPreviewsRepositoryMode.SelectedFolder ? UseRepositoriesOption.SelectedFolder : UseRepositoriesOption.AllFolders; }
		}

		bool IItemPreviewsMatchSettingsBase.IncludeSubrepositories
		{
			get { return RepositoryMode == UseRepositoriesOption.SelectedFolderAndSubfodlers || RepositoryMode == UseRepositoriesOption.AllFolders; }
			set
			{
				// Whatever value is assigned, the setter only turns SelectedFolder into
				// SelectedFolderAndSubfodlers. Other modes stay as they are.
				if (RepositoryMode == UseRepositoriesOption.SelectedFolder)
					RepositoryMode = UseRepositoriesOption.SelectedFolderAndSubfodlers;
			}
		}

		public ItemPreviewMatchDirectoryMode DirectoryMode
		{
			get { return mDirectoryMode; }
			set
			{
				if (mDirectoryMode == value)
					return;

				mDirectoryMode = value;
				OnPropertyChanged(nameof(DirectoryMode));

				// None shows no text; any other mode shows its Description() text.
				if (mDirectoryMode == ItemPreviewMatchDirectoryMode.None)
				{
					DirectoryModeDisplay = string.Empty;
				}
				else
				{
					DirectoryModeDisplay = mDirectoryMode.Description();
				}
			}
		}

		/// <summary>
		/// Not saved, because it is rebuilt from DirectoryMode whenever that property changes.
		/// </summary>
		[JsonIgnore]
		public string DirectoryModeDisplay
		{
			get { return mDirectoryModeDisplay; }
			set
			{
				// Null and empty count as different here, so switching between them still raises
				// PropertyChanged.
				if (string.Equals(mDirectoryModeDisplay, value))
					return;

				mDirectoryModeDisplay = value;
				OnPropertyChanged(nameof(DirectoryModeDisplay));
			}
		}
		#endregion

		//existing previews
		public ExistingPreviewsMode ExistingPreviewsMode { get; set; }

		//new preview option
		public bool AddNewPreviewsAsLast { get; set; }

		//Extra options
		public bool AutoHideImageFilesAfterAutoAssignedAsPreviews { get; set; }

		public bool IncludeLatestVersionItemsOnly { get; set; }
		public bool IncludeLatestVersionImagesOnly { get; set; }


		//supported file formats
		[JsonIgnore]
		public IEnumerable<string> SupportedFileFormats { get; private set; }
		[JsonIgnore]
		public IEnumerable<string> SupportedImageFileFormats { get; private set; }


		#region All Assets and Previews to match
		/// <summary>
		/// Flat extension values that the sync methods rebuild from FileFormats and
		/// ImageFileFormats; a caller may also overwrite them directly.
		/// </summary>
		[JsonIgnore]
		public IEnumerable<string> ItemsFileFormats { get; set; }
		[JsonIgnore]
		public IEnumerable<string> ImagesFileFormats { get; set; }
		[JsonIgnore]
		public IFoldersMatchPattern FoldersMatchPattern { get; set; }
		[JsonIgnore]
		public IFoldersMatchPattern FoldersExcludePattern { get; set; }
		[JsonIgnore]
		public IEnumerable<PreviewsMatchPatternPair_v2> MatchPatternPairs { get; set; }
		#endregion


		//constructor
		public ItemPreviewsMatchSettings_v2()
		{
			//HACK: may null Exception when Json serialize
			ItemsFileFormats = Enumerable.Empty<string>();
			ImagesFileFormats = Enumerable.Empty<string>();
			SupportedFileFormats = Enumerable.Empty<string>();
			SupportedImageFileFormats = Enumerable.Empty<string>();

			// Both folder patterns start as pass-all patterns that match every folder and have no
			// entries.
			FoldersMatchPattern = new AlwaysPassingFoldersMatchPattern();
			FoldersExcludePattern = new AlwaysPassingFoldersMatchPattern();
			MatchPatternPairs = Enumerable.Empty<PreviewsMatchPatternPair_v2>();

			//default value
			AddNewPreviewsAsLast = true;
			// Defaults: new previews go last, existing previews are kept, and the search covers
			// the selected folder with its subfolders.
			DirectoryMode = ItemPreviewMatchDirectoryMode.None;
			ExistingPreviewsMode = ExistingPreviewsMode.KeepExistingPreviews;
			RepositoryMode = UseRepositoriesOption.SelectedFolderAndSubfodlers;
		}

		/// <summary>
		/// this() runs first, so every default exists before the format setters subscribe and sync.
		/// </summary>
		public ItemPreviewsMatchSettings_v2(IItemTypeSystem itemTypeSystem) : this()
		{
			// Creates one active format setting per item type, leaving out the Unknown type.
			// ToList fixes the items that the setter subscribes to.
			FileFormats = new FileFormatsSettingWithActivationList(itemTypeSystem.ItemTypes
					.Where(t => t.TypeID != ItemTypeID.Unknown)
				.Select(t => new FileFormatsSettingWithActivation(t, true))
				.ToList());
			ImageFileFormats = new FileFormatsSetting(itemTypeSystem.ImageItemType);
		}

		//private methods
		private void SyncExtensions()
		{
			// Takes the values of active extensions only, so an IsActiveChanged toggle adds or
			// removes that format's extensions. ToArray freezes the result until the next sync.
			ItemsFileFormats = FileFormats.EnumerateActiveExtensions()
				.Select(e => e.Value)
				.ToArray();
		}
		private void SyncImageFileFormats()
		{
			ImagesFileFormats = ImageFileFormats.Extensions
				.Select(ext => ext.Value)
				.ToArray();
		}

		private void OnExtensionsChangedEventHandler(object sender, EventArgs e)
		{
			SyncExtensions();
		}
		private void OnSettingIsActiveChangedEventHandler(object sender, EventArgs e)
		{
			SyncExtensions();
		}
		private void OnImageFileFormatsExtensionsChangedEventHandler(object sender, EventArgs e)
		{
			SyncImageFileFormats();
		}


		/// <summary>
		/// Fixed group IDs, names and ordering priorities for the three settings sections; the
		/// priorities rise 20, 30 and 40 from asset types to preview types to settings.
		/// </summary>
		private static class FileFormatsGroup
		{
			//HACK: ID & Name - don't change!! these are required when we load the settings in model.
			public const int ID = 1;
			public const string Name = @"Asset Types";
			public const double OrderingPriority = 20;
		}
		private static class ImageFileFormatsGroup
		{
			//HACK: ID & Name - don't change!! these are required when we load the settings in model.
			public const int ID = 5;
			public const string Name = @"Preview Types";
			public const double OrderingPriority = 30;
		}
		private static class OtherSettingsGroup
		{
			//HACK: ID & Name - don't change!! these are required when we load the settings in model.
			public const int ID = 30;
			public const string Name = @"Settings";
			public const double OrderingPriority = 40;
		}
	}
}
