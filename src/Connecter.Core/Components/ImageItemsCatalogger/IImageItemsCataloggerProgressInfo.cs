/*
 * Running counters of directories and files processed, files and tags added, and tags that gained
 * files.
 */
namespace Connecter.Components.ImageItemsCatalogger
{
	public interface IImageItemsCataloggerProgressInfo
	{
		int ProcessedDirectoriesCount { get; }
		int ProcessedFilesCount { get; }
		int AddedFilesCount { get; }
		int AddedTagsCount { get; }
		int TagsWithAddedFilesCount { get; }
	}
}
