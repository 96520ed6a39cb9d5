/*
 * Match settings taken by MatchPreviewsAsync: separate include and exclude patterns for items and
 * for image files, added on top of the shared base settings.
 */
using System.ComponentModel;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IItemPreviewsMatchSettings : IItemPreviewsMatchSettingsBase, INotifyPropertyChanged
	{
		IItemsMatchPattern ItemsMatchPattern
		{
			get;
			set;
		}

		IItemsMatchPattern ItemsExcludePattern
		{
			get;
			set;
		}

		IImagesMatchPattern ImageFilesMatchPattern
		{
			get;
			set;
		}

		IImagesMatchPattern ImageFilesExcludePattern
		{
			get;
			set;
		}
    }
}
