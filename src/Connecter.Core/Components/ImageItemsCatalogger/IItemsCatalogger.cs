/*
 * General item catalogger contract, shaped like IImageItemsCatalogger but with its own parameter
 * and progress types.
 */
using Connecter.Components.ItemsCatalogger;
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
	public interface IItemsCatalogger
	{
		bool HasLastOperations { get; }

		Task CatalogueItemsAsync(CatalogueItemsActionParams prms, System.IProgress<IItemsCataloggerProgressInfo> progress);

		Task UndoLastOperationsAsync();
	}

	public interface IItemsCataloggerProgressInfo
	{
		int ProcessedDirectoriesCount { get; }
		int ProcessedFilesCount { get; }
		int AddedFilesCount { get; }
		/// <summary>
		/// Counts categories added where the image catalogger's progress counts tags added.
		/// </summary>
		int AddedCategoriesCount { get; }
		int TagsWithAddedFilesCount { get; }
	}
}
