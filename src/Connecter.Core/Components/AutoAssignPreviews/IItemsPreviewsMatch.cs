/*
 * One item's match result: the item, whether any images matched, and their full paths.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IItemsPreviewsMatch
    {
		IBaseItem Item
		{
			get;
		}

		bool HasMatches
        {
			get;
        }

		IEnumerable<FilePath> MatchedImagesFullPaths
		{
			get;
        }
	}
}
