/*
 * Settings shared by both match settings forms: which folders to scan and how, which file formats
 * count as items and as images, and how previews are added. IItemPreviewsMatchSettings and
 * IItemPreviewsMatchSettings_v2 both extend it. It raises INotifyPropertyChanged when values
 * change.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IItemPreviewsMatchSettingsBase : INotifyPropertyChanged
	{
		bool IncludeSubrepositories
		{
			get;
			set;
		}

		AutoAssignPreviewsRepositoryMode RepositoryMode
		{
			get;
			set;
		}

		ItemPreviewMatchDirectoryMode DirectoryMode
		{
			get;
			set;
		}

		IFoldersMatchPattern FoldersMatchPattern
		{
			get;
			set;
		}

		IFoldersMatchPattern FoldersExcludePattern
		{
			get;
			set;
		}

		/// <summary>
		/// SupportedFileFormats and SupportedImageFileFormats are read-only. ItemsFileFormats and
		/// ImagesFileFormats are the settable selections.
		/// </summary>
		IEnumerable<string> SupportedFileFormats
		{
			get;
		}

		IEnumerable<string> SupportedImageFileFormats
        {
			get;
        }

		IEnumerable<string> ItemsFileFormats
		{
			get;
			set;
		}

		IEnumerable<string> ImagesFileFormats
		{
			get;
			set;
		}

		ExistingPreviewsMode ExistingPreviewsMode
		{
			get;
			set;
		}

		bool AddNewPreviewsAsLast
		{
			get;
			set;
		}

		bool AutoHideImageFilesAfterAutoAssignedAsPreviews
		{
			get;
			set;
		}

		bool IncludeLatestVersionItemsOnly
		{
			get;
			set;
        }

		bool IncludeLatestVersionImagesOnly
		{
			get;
			set;
        }
	}
}
