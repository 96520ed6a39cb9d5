/*
 * Holds the options of one duplicate search: the content mode, which attributes must match,
 * optional created and modified periods, the repository scope, image comparison switches and a
 * per-item-type list of file extensions. Initialize fills that list from the item types. It must
 * run before the per-type extension methods, which expect an entry for the type. ValidateSettings
 * checks the matching-option count and both periods, collecting every failure into one
 * ValidationResult rather than stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFinderSettings
	{
		#region Fields

		/// <summary>
		/// Also spliced into the validation message, so changing it changes the text the user sees.
		/// </summary>
		private const int MIN_MATCHING_OPTIONS_COUNT = 1;

		/// <summary>
		/// Starts as IgnoreContent, so a fresh object with every matching flag false fails the
		/// option-count rule in ValidateSettings.
		/// </summary>
		private DuplicateAssetsFinderContentMode mContentMode = DuplicateAssetsFinderContentMode.IgnoreContent;
		private DuplicateAssetsFinderRepositoryMode mRepositoryMode;
		
		#endregion

		#region Properties

		/// <summary>
		/// Set by Initialize and never cleared; a second Initialize call adds entries only for
		/// types not yet present.
		/// </summary>
		public bool IsInitialized { get; private set; }

		public DuplicateAssetsFinderContentMode ContentMode
		{
			get { return mContentMode; }
			set
			{
				if(mContentMode == value)
				{
					return;
				}

				mContentMode = value;
			}
		}

		public bool SameFileName { get; set; }

		public bool SameFileExtension{ get; set; }

		public bool SameFileSize { get; set; }

		public bool SameCreatedDateTime { get; set; }

		public bool SameModifiedDateTime { get; set; }

		/// <summary>
		/// Besides turning on the created-date range read by DuplicateAssetsFilterByDateCreated,
		/// this flag counts as one matching option in IsEnoughMatchingOptions.
		/// </summary>
		public bool IsCreatedInPeriod { get; set; }

		public DateTime? CreatedFromDate { get; set; }

		public DateTime? CreatedToDate { get; set; }

		public bool IsModifiedInPeriod { get; set; }

		public DateTime? ModifiedFromDate { get; set; }

		public DateTime? ModifiedToDate { get; set; }

		public DuplicateAssetsFinderRepositoryMode RepositoryMode
		{
			get { return mRepositoryMode; }
			set
			{
				if(mRepositoryMode == value)
				{
					return;
				}

				mRepositoryMode = value;
			}
		}

		public bool IncludeSubrepositories { get; set; }

		/// <summary>
		/// These four checks only test HasValue; whether the bounds are in order is checked in the
		/// period validators.
		/// </summary>
		private bool IsCreatedFromDateValid
		{
			get
			{
				return CreatedFromDate.HasValue;
			}
		}

		private bool IsCreatedToDateValid
		{
			get
			{
				return CreatedToDate.HasValue;
			}
		}

		private bool IsModifiedFromDateValid
		{
			get
			{
				return ModifiedFromDate.HasValue;
			}
		}

		private bool IsModifiedToDateValid
		{
			get
			{
				return ModifiedToDate.HasValue;
			}
		}

		public bool ShowPreviews { get; set; }

		public List<FileFormatsSettingEntry> FileFormatEntries { get; private set; }

		/// <summary>
		/// Rebuilt on every read as a new array holding the extensions of active entries only; an
		/// extension held by two active entries appears twice.
		/// </summary>
		public IReadOnlyList<FileExtension> Extensions
		{
			get
			{
				var exts = FileFormatEntries
							.Where(e => e.IsActive)
							.SelectMany(e => e.Extensions)
							.ToArray();

				return exts;
			}
		}

		public bool CompareImages { get; set; }

		public bool CompareWithRotation { get; set; }

		public bool CompareWithFlip { get; set; }
		#endregion

		#region Constructors

		public DuplicateAssetsFinderSettings()
		{
			ShowPreviews = true;
			FileFormatEntries = new List<FileFormatsSettingEntry>();
		}
		#endregion

		#region Methods

		public void Initialize(IEnumerable<ItemType> itemTypes)
		{
			foreach(var itemType in itemTypes)
			{
				// Types with TypeID Unknown get no entry.
				if(itemType.TypeID != ItemTypeID.Unknown)
				{
					InitializeExtensions(itemType, itemType.AllExtensions);
				}
			}
			IsInitialized = true;
		}

		public ValidationResult ValidateSettings()
		{
			var result = new ValidationResult();

			if(!IsEnoughMatchingOptions())
			{
				result.AddError("When ignoring content, at least " + MIN_MATCHING_OPTIONS_COUNT + " matching option must be selected");
			}

			if(!IsCreatedPeriodValid())
			{
				result.AddError("The defined period is not valid");
			}

			if(!IsModifiedPeriodValid())
			{
				result.AddError("Modified period is not valid");
			}

			return result;
		}

		/// <summary>
		/// Returns null when no entry has this TypeID, as before Initialize or for Unknown types;
		/// the methods below dereference the result, so they then throw NullReferenceException.
		/// </summary>
		public FileFormatsSettingEntry GetFileFormatsEntryForType(ItemType itemType)
		{
			return FileFormatEntries.FirstOrDefault(f => f.ItemType == itemType.TypeID);
		}

		public bool ContainsExtension(ItemType itemType, FileExtension extensions)
		{
			return GetFileFormatsEntryForType(itemType).Extensions.Contains(extensions);
		}

		public bool AreExtensionsForItemTypeActive(ItemType itemType)
		{
			return GetFileFormatsEntryForType(itemType).IsActive;
		}

		public void ActivateExtenionsForItemType(ItemType itemType)
		{
			GetFileFormatsEntryForType(itemType).IsActive = true;
		}

		public void DeactivateExtenionsForItemType(ItemType itemType)
		{
			GetFileFormatsEntryForType(itemType).IsActive = false;
		}

		/// <summary>
		/// Adding an extension already in the set does nothing, because Extensions is a HashSet.
		/// </summary>
		public void AddExtension(ItemType itemType, FileExtension extension)
		{
			GetFileFormatsEntryForType(itemType).Extensions.Add(extension);
		}

		public void RemoveExtension(ItemType itemType, FileExtension extension)
		{
			GetFileFormatsEntryForType(itemType).Extensions.Remove(extension);
		}

		/// <summary>
		/// The first entry per TypeID wins, and later calls for the same type are ignored. New
		/// entries start active.
		/// </summary>
		private void InitializeExtensions(ItemType itemType, IEnumerable<FileExtension> extensions)
		{
			if(!FileFormatEntries.Any(e => e.ItemType == itemType.TypeID))
			{
				FileFormatEntries.Add(new FileFormatsSettingEntry(itemType.TypeID, true, extensions));
			}
		}

		/// <summary>
		/// Counts the seven attribute and period flags only in IgnoreContent mode; any other mode
		/// passes. Example: with only IsModifiedInPeriod set the count is 1, which meets the
		/// minimum of 1.
		/// </summary>
		private bool IsEnoughMatchingOptions()
		{
			var matchingOptionsCount = 0;

			if(ContentMode == DuplicateAssetsFinderContentMode.IgnoreContent)
			{
				if(SameFileName)
				{
					matchingOptionsCount++;
				}

				if(SameFileExtension)
				{
					matchingOptionsCount++;
				}

				if(SameFileSize)
				{
					matchingOptionsCount++;
				}

				if(SameCreatedDateTime)
				{
					matchingOptionsCount++;
				}

				if(SameModifiedDateTime)
				{
					matchingOptionsCount++;
				}

				if(IsCreatedInPeriod)
				{
					matchingOptionsCount++;
				}

				if(IsModifiedInPeriod)
				{
					matchingOptionsCount++;
				}

				return matchingOptionsCount >= MIN_MATCHING_OPTIONS_COUNT;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Off means valid. On, it needs a from date, and a missing to date defaults to today at
		/// midnight. Full values are compared: a from date of today 09:00 with no to date gives
		/// 09:00 &gt; 00:00, so the check fails.
		/// </summary>
		private bool IsCreatedPeriodValid()
		{
			if(!IsCreatedInPeriod)
			{
				return true;
			}

			if(IsCreatedFromDateValid)
			{
				var fromDate = CreatedFromDate;
				var toDate = IsCreatedToDateValid ? CreatedToDate : DateTime.Today;
				
				if(!fromDate.HasValue ||
					!toDate.HasValue)
				{
					return false;
				}

				return fromDate.Value <= toDate.Value;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Same rules as IsCreatedPeriodValid, applied to the modified bounds.
		/// </summary>
		private bool IsModifiedPeriodValid()
		{
			if(!IsModifiedInPeriod)
			{
				return true;
			}

			if(IsModifiedFromDateValid)
			{
				var fromDate = ModifiedFromDate;
				var toDate = IsModifiedToDateValid ? ModifiedToDate : DateTime.Today;

				if(!fromDate.HasValue ||
					!toDate.HasValue)
				{
					return false;
				}

				return fromDate.Value <= toDate.Value;
			}
			else
			{
				return false;
			}
		}
		#endregion
	}

	/// <summary>
	/// Errors stays null until the first AddError, so read HasErrors, which handles null, before
	/// touching Errors.
	/// </summary>
	public class ValidationResult
	{
		public bool HasErrors
		{
			get
			{
				return Errors != null && Errors.Count > 0;
			}
		}

		public List<string> Errors { get; private set; }

		public void AddError(string errorMessage)
		{
			if(Errors == null)
			{
				Errors = new List<string>();
			}

			Errors.Add(errorMessage);
		}
    }

    /// <summary>
    /// ItemType and the set instance are fixed after construction; IsActive and the set's contents
    /// can still be changed through the settings methods.
    /// </summary>
    public class FileFormatsSettingEntry
	{
		#region Properties

		public ItemTypeID ItemType { get; private set; }

		public bool IsActive { get; set; }

		public HashSet<FileExtension> Extensions { get; private set; }
		#endregion

		#region Constructors

		public FileFormatsSettingEntry(ItemTypeID itemType, bool isActive, IEnumerable<FileExtension> extensions)
		{
			ItemType = itemType;
			IsActive = isActive;
			// Copies the input into a new set, so the caller's sequence is not shared and entries
			// equal under FileExtension's equality collapse to one.
			Extensions = new HashSet<FileExtension>(extensions);
		}
		#endregion
	}
}
