/*
 * Builds the extension, created-date and modified-date filters from one settings object and keeps
 * a file only when every filter accepts it. The filters are made in the constructor, so they use
 * the settings as they stood then. FilterAssets is lazy: the Where runs as the result is
 * enumerated. All stops at the first filter that rejects, so the extension check runs before the
 * date filters.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFilterManager
	{
		#region Fields

		private IDuplicateAssetsFilter mFilterByExtensions;
		private IDuplicateAssetsFilter mFilterByDateCreated;
		private IDuplicateAssetsFilter mFilterByDateModified;

		private List<IDuplicateAssetsFilter> mDuplicateAssetsFilters;

		private DuplicateAssetsFinderSettings mSettings;
		#endregion

		#region Constructors

		public DuplicateAssetsFilterManager(DuplicateAssetsFinderSettings settings)
		{
			mSettings = settings;
			InitializeFilters();
		}
		#endregion

		#region Methods

		private void InitializeFilters()
		{
			mFilterByExtensions = new DuplicateAssetsFilterByExtensions(mSettings);
			mFilterByDateCreated = new DuplicateAssetsFilterByDateCreated(mSettings);
			mFilterByDateModified = new DuplicateAssetsFilterByDateModified(mSettings);

			mDuplicateAssetsFilters = new List<IDuplicateAssetsFilter>();

			mDuplicateAssetsFilters.Add(mFilterByExtensions);
			mDuplicateAssetsFilters.Add(mFilterByDateCreated);
			mDuplicateAssetsFilters.Add(mFilterByDateModified);
		}

		public IEnumerable<IFileInfo> FilterAssets(IEnumerable<IFileInfo> fileInfos)
		{
			return fileInfos.Where(fi => mDuplicateAssetsFilters.All(f => f.IsSatisfiedBy(fi)));
		}
		#endregion
	}
}
